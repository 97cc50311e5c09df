namespace Custom.CuPrinterStatusMonitorService
{
    public static class GenericConst
    {
        /// <summary>
        /// Each flag occupies its own bit, so a status word can hold several at once; test with a
        /// bitwise AND against the flag.
        /// </summary>
        public static readonly uint NOPAPER;
        public static readonly uint NEARENDPAP;
        public static readonly uint ENDPAPER;
        public static readonly uint TICKETOUT;
        public static readonly uint VIRTUALENDPAP;
        public static readonly uint NOTCHPOSOK;
        public static readonly uint NOHEAD;
        public static readonly uint NOCOVER;
        public static readonly uint SPOOLING;
        public static readonly uint PAPERROLLING;
        public static readonly uint LFPRESSED;
        public static readonly uint FFPRESSED;
        public static readonly uint OVERTEMP;
        public static readonly uint CLEARBUFFER;
        public static readonly uint HLVOLT;
        public static readonly uint WAITCHRERROR;
        public static readonly uint CMDERROR;
        public static readonly uint PAPERJAM;
        public static readonly uint NOTCHERROR;
        public static readonly uint CUTERROR;
        public static readonly uint CARTEROPEN;
        public static readonly uint RAMERROR;
        public static readonly uint EEPROMERROR;
        public static readonly uint RXCHARS;
        public static readonly uint FPGAERROR;
        public static readonly uint PROGRAMERROR;

        public static readonly long PRNSTATUS_OFFLINE;              //printer cannot be found
        public static readonly long PRNSTATUS_COMMERR;              //communication error

        public static readonly int MINPOLLINGTIME;                  //minimum time to poll in ms
        public static readonly int MAXPOLLINGTIME;                  //max time to poll in ms

        public static readonly string FILE_DESCR_CUSTOM_CEDLM;

        //Properties.Settings bits values
        public static readonly uint SETTINGS_INC_PRN_USB;
        public static readonly uint SETTINGS_INC_PRN_COM;
        public static readonly uint SETTINGS_INC_PRN_ETH;
        public static readonly uint SETTINGS_ENABLE_PRN_COM;
        public static readonly uint SETTINGS_COM_ERR_OFFILINE;
        public static readonly uint SETTINGS_COM_DISRET_GETSTS;
        public static readonly uint SETTINGS_COM_KEEP_OPEN_CESMLM;
        public static readonly uint SETTINGS_SET_STARTSPLASHS;
        public static readonly uint SETTINGS_SET_IGN_OFFILINE;
        public static readonly uint SETTINGS_SET_IGN_NOTAVAILABLE;
        public static readonly uint SETTINGS_SET_PJAM_HUPSPOOL;
        public static readonly uint SETTINGS_SET_PJAM_NOTCHERR;

        //Notifications bits values
        public static readonly uint NOTIFICATIONS_NONE;
        public static readonly uint NOTIFICATIONS_EMAIL;

        //customize values
        public static readonly uint PROP_NOTIFICATIONS_TIMEDEFAULT;
        public static readonly bool PROP_NOTIFICATIONS_ENABLEDDEFAULT;
        public static readonly int PROP_LOOPTIME;                   //time to loop between pollings
        public static readonly string PROP_PRINTERNAME;             //which printer contains substring
        public static readonly string COMPANY_DRIVERS;              //printer manufacturer of the drivers
        public static readonly int PROP_PORTSUPPORTED;              //1 for usb, 2 for usb/com, 3 for usb/com/eth, 4 for com /eth
        public static readonly uint PROP_SETTINGS;                  //settings parameter
        public static readonly uint PROP_STATUSMASK;                //all errors are taken as default
        public static readonly uint PROP_NOTIFICATIONS;             //no notifications by default
        public static readonly uint PROP_NOTIFICATIONS_STATUSMASK;  //errors that may notify
        public static readonly bool PROP_NOTIFICATION_OFFLINE;      //trigger notifications if offline
        public static readonly int NUMRETRYGETSTS_DEFAULT;          //default number of times wehn a polling command has failed
        public static readonly int RETRYGETSTSSLEEP_DEFAULT;        //sleep time between retries of polling when a command has failed
        public static readonly int TIMERECHECKPRINTER;              //time to check again if printer has disappeared

        public static readonly int TIMEOUT_WAIT_EVENT;
        public static readonly int TIMEOUT_RECREATE_PIPES;

        public static readonly int MAXBUFFERSIZE;                   //max length of the buffer containing device status

        public static readonly string SERVICE_NAME;                 //name of the service for the service control manager
        public static readonly int LOOPTIME_DEFAULT;                //default time between checks, in seconds

        //texts of the printer list in the log
        public static readonly string NULL_TEXT;
        public static readonly string FORMAT_PORT_DATA;
        public static readonly string STRING_SEPARATOR;

        //texts of the e-mail notice
        public static readonly string MAIL_SUBJECT;
        public static readonly string MAIL_CONTENT;

        //log texts
        public static readonly string LOG_STOP_SERVICE;
        public static readonly string LOG_STOPED_EXIT;
        public static readonly string LOG_SHUTDOWNED_SERVICE;
        public static readonly string LOG_TRY_SEND_MAIL;
        public static readonly string LOG_RESULT_SEND_MAIL;
        public static readonly string LOG_RESULT_SEND_MAIL_ERROR;
        static GenericConst()
        {
            //status flags
            NOPAPER = 0x00000001;
            NEARENDPAP = 0x00000004;
            ENDPAPER = 0x00000010;
            TICKETOUT = 0x00000020;
            VIRTUALENDPAP = 0x00000040;
            NOTCHPOSOK = 0x00000080;
            NOHEAD = 0x00000100;
            NOCOVER = 0x00000200;
            SPOOLING = 0x00000400;
            PAPERROLLING = 0x00000800;
            LFPRESSED = 0x00002000;
            FFPRESSED = 0x00004000;
            OVERTEMP = 0x00010000;
            CLEARBUFFER = 0x00040000;
            HLVOLT = 0x00080000;
            WAITCHRERROR = 0x00100000;
            CMDERROR = 0x00200000;
            PAPERJAM = 0x00400000;
            NOTCHERROR = 0x00800000;
            CUTERROR = 0x01000000;
            CARTEROPEN = 0x02000000;
            RAMERROR = 0x04000000;
            EEPROMERROR = 0x08000000;
            RXCHARS = 0x10000000;
            FPGAERROR = 0x20000000;
            PROGRAMERROR = 0x40000000;

            //other status
            PRNSTATUS_OFFLINE = 0x7FFFFFFFFFFFFFFE;
            PRNSTATUS_COMMERR = 0x7FFFFFFFFFFFFFFD;

            //file with customize values
            FILE_DESCR_CUSTOM_CEDLM = "PTYPES/CUSTOM_CEDLM";

            //Properties.Settings bits values
            SETTINGS_INC_PRN_USB = 0x0001;
            SETTINGS_INC_PRN_COM = 0x0002;
            SETTINGS_INC_PRN_ETH = 0x0004;
            SETTINGS_ENABLE_PRN_COM = 0x0008;
            SETTINGS_COM_ERR_OFFILINE = 0x0010;
            SETTINGS_COM_DISRET_GETSTS = 0x0020;
            SETTINGS_COM_KEEP_OPEN_CESMLM = 0x0040;
            // Settings bits jump from the low byte to bit 16 and bits 24 to 27, leaving gaps for
            // further options in each group.
            SETTINGS_SET_STARTSPLASHS = 0x010000;
            SETTINGS_SET_IGN_OFFILINE = 0x01000000;
            SETTINGS_SET_IGN_NOTAVAILABLE = 0x02000000;
            SETTINGS_SET_PJAM_HUPSPOOL = 0x04000000;
            SETTINGS_SET_PJAM_NOTCHERR = 0x08000000;

            // NOTIFICATIONS_NONE is zero, so it cannot be tested with a bitwise AND; compare the
            // whole value for equality instead.
            NOTIFICATIONS_NONE = 0x00000000;
            NOTIFICATIONS_EMAIL = 0x00000001;

            //customizeable settings
            PROP_NOTIFICATIONS_TIMEDEFAULT = 60;        //60 minutes until a new notification is triggered
            PROP_NOTIFICATIONS_ENABLEDDEFAULT = true;   //true to send email notification by default
            // Any configured polling interval is expected to lie between 500 ms and 300000 ms.
            MINPOLLINGTIME = 500;                       //minimum time interval is 500 ms
            MAXPOLLINGTIME = 5 * 60 * 1000;             //maximum time interval between pollings is 5 minutes (300.000 ms)
            // This assignment depends on MINPOLLINGTIME being set first in this constructor;
            // reordering would leave PROP_LOOPTIME at zero.
            PROP_LOOPTIME = MINPOLLINGTIME;             //use default value as default time to poll printer
            // Null means no name filter is applied to printer names.
            PROP_PRINTERNAME = null;                    //this printer does not contain any substring
            COMPANY_DRIVERS = "CUSTOM";                 //drivers of the printer manufacturer
            PROP_PORTSUPPORTED = 2;                     //devices support USB and COM port
            // Only the USB inclusion bit is set, so COM and Ethernet printers start excluded even
            // though PROP_PORTSUPPORTED allows COM.
            PROP_SETTINGS = SETTINGS_INC_PRN_USB;       //include printers USB and support status query
            // With all bits set, every status flag counts when the mask is applied.
            PROP_STATUSMASK = 0xFFFFFFFF;               //all the errors are enabled by default
            PROP_NOTIFICATIONS = NOTIFICATIONS_NONE;    //no notification by default
            // A zero mask lets no status flag trigger a notification, independent of
            // PROP_NOTIFICATIONS_ENABLEDDEFAULT.
            PROP_NOTIFICATIONS_STATUSMASK = 0x00000000; //by default, no errors can trigger a notification
            PROP_NOTIFICATION_OFFLINE = false;          //disable notification if offline by default
            // With 4 retries at 300 ms apart, a failing poll adds roughly 1.2 seconds of sleep
            // before giving up.
            NUMRETRYGETSTS_DEFAULT = 4;                 //four retries to poll printers
            RETRYGETSTSSLEEP_DEFAULT = 300;             //300 ms between retries of pollings
            TIMERECHECKPRINTER = 5 * 1000;              //try again in 5 seconds to search for printer
            // Both timeouts are in milliseconds: 5000 ms to wait for an event and 2000 ms before
            // recreating pipes.
            TIMEOUT_WAIT_EVENT = 5 * 1000;
            TIMEOUT_RECREATE_PIPES = 2 * 1000;
            // 64 * 1024 gives 65536 bytes.
            MAXBUFFERSIZE = 64 * 1024;                  //maximum size of a status request (64K for big answer of the printer)

            SERVICE_NAME = "CuPrinterStatusMonitorService";
            LOOPTIME_DEFAULT = 1;

            NULL_TEXT = "";
            FORMAT_PORT_DATA = " - ";
            STRING_SEPARATOR = " - ";

            // The subject is put before the configured mail subject, the content after the
            // configured mail body.
            MAIL_SUBJECT = "[" + SERVICE_NAME + "] ";
            MAIL_CONTENT = "A monitored printer reported a status chosen for notification.";

            LOG_STOP_SERVICE = "Service stopping.";
            LOG_STOPED_EXIT = "Service stopped.";
            LOG_SHUTDOWNED_SERVICE = "System shutdown: the service stops.";
            LOG_TRY_SEND_MAIL = "Sending the notification e-mail.";
            LOG_RESULT_SEND_MAIL = "E-mail not sent: ";
            LOG_RESULT_SEND_MAIL_ERROR = "E-mail sending failed: ";
        }
    }
}
