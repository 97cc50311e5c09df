#region Using directives
using System;
using System.ServiceProcess;
using System.IO.Pipes;
using System.Threading;
using System.Timers;
using Microsoft.Win32;
using Custom.CuPrinterStatusMonitorService;
using CuPrinterStatusMonitorService.Email;
using CuPrinterStatusMonitorService.Manager;
using System.Management;
using CuPrinterStatusMonitorServiceCDll;
using Logging;
#endregion

namespace CuPrinterStatusMonitorService
{
    /// <summary>
    /// FR: Service Windows (Windows 2000 et suivant) implémentant un moniteur de port de sortie pour des imprimantes
    /// EN: Windows Service (Windows 2000 +) implementing a printer ouput port monitor 
    /// RU: Служба Windows (Windows 2000 и следующие) реализация монитора порта вывода для принтеров
    /// </summary>
    public partial class MainService : ServiceBase
    {
        private const int SWITCH_VALUE_START_MONITOR = 1;
        private const int SWITCH_VALUE_STOP_MONITOR = 0;
        /// <summary>
        /// Gestionnaire de l'état du service Windows sur son contrôleur
        /// EN: Gesrtion of Windows service states on its Service Controller
        /// </summary>
        private ServiceStatusManager ServiceStatusManager;
        private System.Timers.Timer Timer;
        private DateTime App_Ticks;
        /// <summary>
        /// Variable correspondant au tube nommé, création du tube nommé
        /// EN: Named tube description variable
        /// </summary>
        private NamedPipeServerStream server;
        /// <summary>
        /// Variable de travail
        /// FR: Créée pour la gestion du tube de communication
        /// Stocke l'état des latences de retour du tube de communication
        /// </summary>
        private IAsyncResult asynchro_res;
        /// <summary>
        /// Fonction asynchrone de travail pour la gestion du tube de communication
        /// </summary>
        private AsyncCallback PipeReadCallBk;
        /// <summary>
        /// The WMI watcher that InitWatcher starts and OnStop stops.
        /// </summary>
        private ManagementEventWatcher watcher;
        /// <summary>
        /// Variable de travail pour l'ouverture de la clef dans la base de registre
        /// </summary>
        private static RegistryKeys Reg = new RegistryKeys();
        /// <summary>
        /// Variable de travail pour le délai entre vérification (timer)
        /// En secondes
        /// </summary>
        private int loop_time_sec = GenericConst.LOOPTIME_DEFAULT;

        /// <summary>
        /// Variable de travail
        /// Ensemble d'actions hautes qui peuvent être mises en place pour surveiller les impressions
        /// </summary>
        private NotificationManager nm;

        private bool m_Modified = false;
        private int m_SkipModifyTimer = 0;
        private System.ComponentModel.IContainer components;

        #region Define and properties :




        public int LoopTime { get; set; }

        public uint Settings { get; set; }

        public uint Notifications { get; set; }

        public uint StatusNotifications { get; set; }

        public bool OfflineNotification { get; set; }

        public uint TimeNotifications { get; set; }

        public string[] PrinterArray { get; set; }



        public PrinterInfo[] PrinterInfoArray { get; set; }

        public Int32 PortsSupported { get; set; }

        public uint StatusBitSupportedMask { get; set; }

        public uint StatusBitMask { get; set; }

        public SMTPParams EMailParams { get; set; }
        #endregion Define and properties

        public MainService()
        {
            InitializeComponent();
        }

        public static void Main()
        {
            ServiceBase.Run(new MainService());
        }

        /// <summary>
        /// Reads the settings, a value given on the command line winning over the registry's, then
        /// builds the printer list and starts the pipe, the WMI watcher and the polling timer.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            this.ServiceStatusManager = new ServiceStatusManager(this.ServiceHandle);
            this.ServiceStatusManager.SetStatus(Win32.ServiceState.SERVICE_START_PENDING);

            ManageCommandLine.GestCommandLineParams(args);

            this.LoopTime = Reg.RegistryKeysReadStatusPollingTime();
            if (CommandLineVars.LoopTime != -1)
                this.LoopTime = CommandLineVars.LoopTime;

            this.Settings = Reg.RegistryKeysReadSettings();
            if (CommandLineVars.Settings != null)
                this.Settings = CommandLineVars.Settings.Value;

            int verbosity = Reg.RegistryKeysReadVerbosity();
            if (CommandLineVars.LogVerbosity != -1)
                verbosity = CommandLineVars.LogVerbosity;

            this.StatusBitMask = Reg.RegistryKeysReadStatusFlag();
            this.Notifications = Reg.RegistryKeysReadNotifications();
            this.StatusNotifications = Reg.RegistryKeysReadStatusNotifications();
            this.OfflineNotification = Reg.RegistryKeysReadOfflineNotification();
            this.TimeNotifications = Reg.RegistryKeysReadTimeNotifications();
            this.EMailParams = Reg.RegistryKeysReadEmailParams();

            StatusLogger.LogLevel = (byte)verbosity;
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Service starting: polling time " + this.LoopTime + " ms, settings 0x"
                + this.Settings.ToString("X") + ", verbosity " + verbosity + ", printer " + (CommandLineVars.PrintersName == null ? "from discovery" : CommandLineVars.PrintersName[0]) + ".");

            this.PrinterInfoArray = new PrinterInfo[0];
            this.GenerateSettings();
            this.TryGeneratePrintersList();

            CuCustomWndAPI.Init((byte)verbosity);

            this.PipeReadCallBk = new AsyncCallback(PipeCallBack);
            asynchro_res = Pipes.CreateServerPipe(ref server, PipeReadCallBk);

            this.InitWatcher();

            this.nm = new NotificationManager();
            this.Timer = new System.Timers.Timer(this.LoopTime);
            this.Timer.Elapsed += OnTimer;
            this.Timer.Start();

            this.ServiceStatusManager.SetStatus(Win32.ServiceState.SERVICE_RUNNING);
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Service started.");
        }

        /// <summary>
        /// A printer list that can't be built is logged, and the printers already known stay.
        /// </summary>
        private void TryGeneratePrintersList()
        {
            try
            {
                this.GeneratePrintersList();
            }
            catch (Exception Ex)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Printer list not built, " + this.PrinterInfoArray.Length + " printer(s) kept: " + Ex.Message);
            }
        }

        /// <summary>
        /// One polling round: the printer list is built again after a configuration change, then
        /// each printer's device status is written into its spooler status and may be e-mailed.
        /// </summary>
        public void LoopCheck()
        {
            bool changed = this.IsChangedSomething();
            if (changed)
            {
                this.TryGeneratePrintersList();
            }
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Polling " + this.PrinterInfoArray.Length + " printer(s).");

            for (int idx = 0; idx < this.PrinterInfoArray.Length; idx++)
            {
                PrinterInfo printer = this.PrinterInfoArray[idx];
                uint status = 0;
                try
                {
                    if (GetStatus.GetPrinterStatus(ref printer, ref status, this.Settings, changed) == GetStatus.Errors.ERR_NO)
                    {
                        status &= this.StatusBitMask;
                        printer.LastOffline = false;
                        PrinterDiscovery.ApplyPrinterStatus(ref printer, status, this.Settings);
                    }
                    else
                    {
                        printer.LastOffline = true;
                        PrinterDiscovery.ApplyPrinterStatus(ref printer, PrinterDiscovery.IsPrinterAvailable(printer.PrinterName) ? GenericConst.PRNSTATUS_COMMERR : GenericConst.PRNSTATUS_OFFLINE, this.Settings);
                    }

                    if (this.nm.IsNotificationDue(printer, status, this.Notifications, this.StatusNotifications, this.OfflineNotification, this.TimeNotifications))
                    {
                        EmailWorker worker = new EmailWorker { Sender = new SendEmail(this.EMailParams) };
                        new Thread(worker.SendInBackground).Start();
                    }
                }
                catch (Exception Ex)
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "some printer status exception (LoopCheck) " + printer.PrinterName + ": " + Ex);
                }
            }
        }

        /// <summary>
        /// The answer to one pipe request. A Set request stores its value in the registry and in
        /// the running service; a request kind with no answer of its own gets an Ack.
        /// </summary>
        public MessageData CheckMessageDataComand(MessageData request)
        {
            switch (request.MessageType)
            {
                case MessageData.MsgType.SetStatusBitMask:
                    this.StatusBitMask = Convert.ToUInt32(request.ObjectData);
                    Reg.RegistryKeysWriteStatusFlag(this.StatusBitMask);
                    return Pipes.CreateAnswer_SetStatusBitMask();

                case MessageData.MsgType.SetSettings:
                    uint settings = Convert.ToUInt32(request.ObjectData);
                    // Printers that the new settings leave out get their spooler status back first.
                    this.LoopTimer(settings);
                    this.Settings = settings;
                    Reg.RegistryKeysWriteSettings(settings);
                    this.GenerateSettings();
                    this.TryGeneratePrintersList();
                    return Pipes.CreateAnswer_SetSettings();

                case MessageData.MsgType.SetNotifications:
                    this.Notifications = Convert.ToUInt32(request.ObjectData);
                    Reg.RegistryKeysWriteNotifications(this.Notifications);
                    return Pipes.CreateAnswer_SetNotifications();

                case MessageData.MsgType.SetStatusPollingTime:
                    int loopTime = Convert.ToInt32(request.ObjectData);
                    // As on the command line, a polling time out of range is neither stored nor
                    // applied.
                    if (loopTime >= GenericConst.MINPOLLINGTIME && loopTime <= GenericConst.MAXPOLLINGTIME)
                    {
                        this.LoopTime = loopTime;
                        Reg.RegistryKeysWriteStatusPollingTime(loopTime);
                        this.Timer.Interval = loopTime;
                    }
                    return Pipes.CreateAnswer_SetStatusPollingTime();

                case MessageData.MsgType.SetStatusNotifications:
                    this.StatusNotifications = Convert.ToUInt32(request.ObjectData);
                    Reg.RegistryKeysWriteStatusNotifications(this.StatusNotifications);
                    return Pipes.CreateAnswer_SetStatusNotifications();

                case MessageData.MsgType.GetNotifications:
                    return Pipes.CreateAnswer_GetNotifications(this.Notifications);

                case MessageData.MsgType.GetStatusNotifications:
                    return Pipes.CreateAnswer_GetStatusNotifications(this.StatusNotifications);

                case MessageData.MsgType.GetStatusBitMask:
                    return Pipes.CreateAnswer_GetStatusBitMask(this.StatusBitMask);

                case MessageData.MsgType.GetTimeNotifications:
                    return Pipes.CreateAnswer_GetTimeNotifications(this.TimeNotifications);

                case MessageData.MsgType.PrintersData:
                    object[] printers = new object[this.PrinterInfoArray.Length];
                    for (int idx = 0; idx < printers.Length; idx++)
                    {
                        PrinterInfo printer = this.PrinterInfoArray[idx];
                        printers[idx] = new object[] { printer.PrinterName, printer.PortType.ToString(), printer.LastStatus };
                    }
                    return Pipes.CreateAnswer_PrintersData(printers);

                default:
                    return Pipes.CreateAnswer_Ack();
            }
        }

        public void TestStartupAndStop(string[] args)
        {
            this.OnStart(args);
            
            // Keeps the test process alive after OnStart: 20 * 1000000 ms is 20,000 seconds, about
            // 5.5 hours.
            Thread.Sleep(20 * 1000000);
        }

        protected override void OnStop()
        {
            StatusLogger.Log(StatusLogger.GetCallerName(), StatusLogger.ModeResume, GenericConst.LOG_STOP_SERVICE);
            StatusLogger.Log(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Service stop requested.");

            //  Arrêter d'écouter le tube de communication pour la supervision des imprimantes
            if (Timer != null && this.Timer.Enabled)
            {
                this.Timer.Enabled = false;
                this.Timer.Dispose();
            }

            if (watcher != null)
            {
                watcher.Stop();
                watcher.Dispose();
            }

            if (FeatureSwitches.FeatureEnabled)
            {
                // A failing Dispose or Close is swallowed so shutdown goes on to release the
                // printers.
                try
                {
                    server.Dispose();
                    server.Close();

                    server = null;
                }
                catch
                {
                }
            }

            StatusLogger.Log(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Releasing printer notifications.");

            // For each printers 
            for (int idx = 0; idx < PrinterInfoArray.Length; idx++)
            {
                // Clearing Notifications
                PrinterInfo printer = this.PrinterInfoArray[idx];
                // Only printers with an interface number are reset on stop; the others are left as
                // they are.
                int? interface_nb = printer.InterfaceNumber;

                if (interface_nb != null)
                {
                    try
                    {
                        if (printer.PortType == PrinterInfo.PTYPE.COM)
                        {
                            if (FeatureSwitches.FeatureDisabled)
                                PrinterDiscovery.RemovePrinterJobs(printer.PrinterName, false);
                        }
                        // Applies a status value of 0 with the current Settings, so each monitored
                        // printer is set back before the service exits.
                        PrinterDiscovery.ApplyPrinterStatus(ref printer, 0L, this.Settings);
                    }
                    catch (Exception Ex)
                    {
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "some spooler (SM LM ?) can't resume." + Ex);
                    }
                }
            }

            // Realease Printer Monitor Managers
            ServiceTypes.ReleasePointers();
            CuCustomWndAPI.ReleasePointers();

            StatusLogger.Log(StatusLogger.GetCallerName(), StatusLogger.ModeResume, GenericConst.LOG_STOPED_EXIT);
        }

        protected override void OnShutdown()
        {
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeResume, GenericConst.LOG_SHUTDOWNED_SERVICE);

            // Shutdown runs the same clean-up as a normal stop, between its own log lines.
            this.OnStop();

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeResume, GenericConst.LOG_STOPED_EXIT);
        }

        /// <summary>
        /// Méthide prototype pour le tube nommé de communication
        /// </summary>
        /// <param name="result"></param>
        private void PipeCallBack(IAsyncResult result)
        {
            try
            {
                // Ends the pending wait started by CreateServerPipe; the same result must be
                // passed back here before the stream can be read or written.
                server.EndWaitForConnection(result);

                // Construct and define comand messages
                MessageData request = MessageData.DataReceiveFromPipe(server);
                if (request != null)
                {
                    MessageData answer = CheckMessageDataComand(request);
                    // The answer is packed into the byte layout sent back over the pipe.
                    byte[] buffer = ProjectInstaller.PackMessage(answer, 732, 717);
                    // Etablish communication and send result to Smart Monitor
                    server.Write(buffer, 0, buffer.Length);
                }
                // Each connection serves one request; the stream is closed and a fresh listening
                // pipe is created so the next client can connect.
                server.Close();
                server = null;
                asynchro_res = Pipes.CreateServerPipe(ref server, PipeReadCallBk);
            }
            catch (Exception Ex)
            {
                // A pipe that OnStop disposed stays closed; after any other failure the next
                // client gets a fresh listening pipe, as after a request that was served.
                if (server != null && !(Ex is ObjectDisposedException))
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "Pipe request failed: " + Ex.Message);
                    server.Close();
                    server = null;
                    asynchro_res = Pipes.CreateServerPipe(ref server, PipeReadCallBk);
                }
            }
        }

        /// <summary>
        /// Méthode pour la surveillance des imprimantes
        /// </summary>
        /// <param name="change_settings">Configurations et fonctions à mettre en pratique</param>
        private void LoopTimer(uint change_settings)
        {
            PrinterInfo printer;
            int? interface_nb;
            
            for (int idx = 0; idx < PrinterInfoArray.Length; idx++)
            {
                printer = this.PrinterInfoArray[idx];
                interface_nb = printer.InterfaceNumber;

                if (interface_nb != null)
                {
                    // Si que nous voulons que les imprimantes USB ne sont pas surveillées !!!
                    if ((change_settings & GenericConst.SETTINGS_INC_PRN_USB) != 0 || printer.PortType != PrinterInfo.PTYPE.USB)
                    {
                        // .. sinon pour les imprimantes IPP (ethernet)
                        if (printer.PortType != PrinterInfo.PTYPE.ETH || (change_settings & GenericConst.SETTINGS_INC_PRN_ETH) != 0)
                            continue;
                    }
                    try
                    {
                        if (printer.PortType == PrinterInfo.PTYPE.COM)
                        {
                            // We must test COM port before
                            if (FeatureSwitches.FeatureDisabled)
                                PrinterDiscovery.RemovePrinterJobs(printer.PrinterName, false);
                        }
                        PrinterDiscovery.ApplyPrinterStatus(ref printer, 0L, change_settings);
                    }
                    catch (Exception Ex)
                    {
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "some notification manager exception (LoopTimer)." + Ex);
                    }
                }
            }
        }



        public void OnTimer(object sender, ElapsedEventArgs args)
        {
            // Stop timer
            this.Timer.Enabled = false;
            // Testing printers
            this.LoopCheck();
            // Restart timer
            this.Timer.Start();
        }

        #region Methods 
        /// <summary>
        /// Turns the Settings bits into the port mask passed to BuildPrinterInfos. USB gives 1,
        /// Ethernet 4, COM 2. For example, USB and COM with the COM enable bit give 1 | 2 = 3.
        /// </summary>
        public void GenerateSettings()
        {
            // explicit declarartion
            this.PortsSupported = 0;

            if ((this.Settings & GenericConst.SETTINGS_INC_PRN_USB) != 0)
            {
                this.PortsSupported |= (int)PrinterInfo.PTYPE.USB;
            }

            if ((this.Settings & GenericConst.SETTINGS_INC_PRN_ETH) != 0)
            {
                this.PortsSupported |= (int)PrinterInfo.PTYPE.ETH;
            }

            if ((this.Settings & GenericConst.SETTINGS_INC_PRN_COM) != 0)
            {
                // COM Port need an other to enable
                if ((this.Settings & GenericConst.SETTINGS_ENABLE_PRN_COM) != 0)
                {
                    this.PortsSupported |= (int)PrinterInfo.PTYPE.COM;
                }
            }
        }

        /// <summary>
        /// Picks the printer names in rising order of priority: all names found by discovery, then
        /// the single PROP_PRINTERNAME, then names from the command line, which wins over both.
        /// </summary>
        public void GeneratePrintersList()
        {
            int idx;

            // Default value
            this.PrinterArray = PrinterDiscovery.TryGetPrinterNames();

            // Setting Property value name
            if (GenericConst.PROP_PRINTERNAME != null)
            {
                this.PrinterArray = new string[1];
                this.PrinterArray[0] = GenericConst.PROP_PRINTERNAME;
            }

            // Or setting Parameters value name
            if (CommandLineVars.PrintersName != null)
            {
                this.PrinterArray = CommandLineVars.PrintersName;
            }
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "tab printers names count: " + this.PrinterArray.Length);

            for (idx = 0; idx < this.PrinterArray.Length; idx++)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, (idx + 1) + " - printer name >> " + this.PrinterArray[idx]);
            }

            // PortsSupported should be set by GenerateSettings before this call, since it limits
            // which printers get infos.
            this.PrinterInfoArray = PrinterDiscovery.BuildPrinterInfos(this.PrinterArray, this.PortsSupported); //getting infos !
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "printers infos count (COM monitoring): " + this.PrinterInfoArray.Length);


            for (idx = 0; idx < this.PrinterInfoArray.Length; idx ++)
            {
                // A printer with no port data is logged with NULL_TEXT in place of the port part.
                string port_data = GenericConst.NULL_TEXT;
                if (this.PrinterInfoArray[idx].PortData != null)
                {
                    port_data = GenericConst.FORMAT_PORT_DATA + this.PrinterInfoArray[idx].PortData;
                }
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, (idx + 1) + GenericConst.STRING_SEPARATOR
                    + this.PrinterInfoArray[idx].PrinterName + GenericConst.STRING_SEPARATOR
                    + this.PrinterInfoArray[idx].PortType + port_data);
            }
        }
        #endregion

        #region Notification's Timer control
        public bool IsChangedSomething()
        {
            SpinWait.SpinUntil(() => modifystateWait());

            // Waits until this method wins the 0-to-1 swap of m_SkipModifyTimer, so m_Modified is
            // read and cleared while the WMI event handler cannot set it; the field is put back to
            // 0 on both paths or the next caller would spin forever.
            if (m_Modified == false)
            {
                Interlocked.Exchange(ref m_SkipModifyTimer, 0);
                return false;
            }
            else
            {
                 m_Modified = false;
                 Interlocked.Exchange(ref m_SkipModifyTimer, 0);
                 return true;
            }
        }

        private bool modifystateWait()
        {
            // Returns true only for the caller that moved m_SkipModifyTimer from 0 to 1, which
            // then owns the gate until it writes 0 back.
            return Interlocked.CompareExchange(ref m_SkipModifyTimer, 1, 0) == 0;
        }

        #endregion

        private void InitWatcher()
        {
            // Watches WMI creation events for Win32_PrinterConfiguration instances; each event
            // marks the configuration as modified for IsChangedSomething to pick up.
            watcher = new ManagementEventWatcher();

            WqlEventQuery query = new WqlEventQuery("select * from __InstanceCreationEvent" + " where TargetInstance isa \"Win32_printerconfiguration\"");

            watcher.EventArrived +=new EventArrivedEventHandler(watcher_EventArrived);
            watcher.Query = query;
            watcher.Start();
        }
        void watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Printer configuration change detected.");
            // Takes the same 0-to-1 gate as IsChangedSomething before setting m_Modified, then
            // puts it back to 0; the flag is only written while the gate is held.
            SpinWait.SpinUntil(() => applyModifyState());
            m_Modified = true;
            Interlocked.Exchange(ref m_SkipModifyTimer, 0);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.CanShutdown = true;
            this.ServiceName = GenericConst.SERVICE_NAME;

        }
        /// <summary>
        /// Same 0-to-1 swap as modifystateWait; both gates share m_SkipModifyTimer, so only one of
        /// the two sides can hold it at a time.
        /// </summary>
        private bool applyModifyState()
        {
            return Interlocked.CompareExchange(ref m_SkipModifyTimer, 1, 0) == 0;
        }
        /// <summary>
        /// Méthode contenue dans un thread pour envoyer un email
        /// </summary>
        private sealed class EmailWorker
        {
            public SendEmail Sender;

            public void SendInBackground()
            {
                // Marked as background so a pending send does not keep the process alive when the
                // service exits.
                Thread.CurrentThread.IsBackground = true;

                try
                {
                    SMTPParams.SMTPParamsError err;
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, GenericConst.LOG_TRY_SEND_MAIL);

                    err = Sender.SendEmailMessage(GenericConst.MAIL_SUBJECT, GenericConst.MAIL_CONTENT);

                    // ERR_NO is logged as finished; any other result is logged with its error.
                    if (err == SMTPParams.SMTPParamsError.ERR_NO)
                    {
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "E-mail sending finished.");
                    }
                    else
                    {
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, GenericConst.LOG_RESULT_SEND_MAIL + err + ".");
                    }
                }
                catch (Exception Ex)
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, GenericConst.LOG_RESULT_SEND_MAIL_ERROR + Ex);
                }
            }
        }
    }
}
