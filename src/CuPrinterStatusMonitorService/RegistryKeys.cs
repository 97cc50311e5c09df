/*
 * Reads and writes the monitor service's configuration as values under two HKEY_LOCAL_MACHINE
 * keys, the service key and its Mail child key, and offers static helpers to test for, delete and
 * list registry keys. Each Read method falls back to a default. When the service key is absent it
 * creates the key and writes that one value; when only the value is absent it writes the default
 * and returns it; otherwise it returns the stored value. Each Write method stores a value only if
 * the service key already exists, so a write made before any Read has created the key is silently
 * dropped. The email reader fills an SMTPParams from twelve Mail values, and the password is
 * stored encrypted and decrypted on read.
 */
using System;
using Microsoft.Win32;
using System.Collections.Generic;
using System.Security.Permissions;

using System.Linq;

using Custom.CuPrinterStatusMonitorService;
using CuPrinterStatusMonitorServiceCDll;
using Logging;

namespace CuPrinterStatusMonitorService
{
    /// <summary>
    /// Holds no fields beyond constants, so every instance method goes straight to the registry and
    /// any two instances read and write the same values.
    /// </summary>
    public class RegistryKeys
    {
        #region Constants

        /// <summary>
        /// Prefixed onto the subkey paths below to form full key names, because Registry.GetValue
        /// and Registry.SetValue take a name that starts with a root key rather than a RegistryKey
        /// handle.
        /// </summary>
        private const string _HKEY_ROOT_NAME = "HKEY_LOCAL_MACHINE";
        private const RegistryHive _HIVE_FOR_CUPRINTER_MON_SERVICE_ = RegistryHive.LocalMachine;

        /// <summary>
        /// Path relative to Registry.LocalMachine, used with KeyExists and CreateNewRegistrySubKey.
        /// The status flag, polling time, settings, verbosity and notification values all live
        /// directly under this key as DWORDs.
        /// </summary>
        private const string SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE = @"SOFTWARE\Custom\CuPrinterStatusMonitorService";
        /// <summary>
        /// Child of the service key that holds the twelve SMTP and address values read by
        /// RegistryKeysReadEmailParams.
        /// </summary>
        private const string SUBKEYPATH_FOR_CED_MAILER = @"SOFTWARE\Custom\CuPrinterStatusMonitorService\Mail";

        /// <summary>
        /// Passed with GenericFunctions._saltRegistry to both EncryptStringAES and
        /// DecryptStringAES. The same pair must be used on both sides, so changing it means stored
        /// passwords no longer match the pair they were encrypted with.
        /// </summary>
        private const string APPKEYNAME = @"<APP_KEY_PLACEHOLDER>";

        /// <summary>
        /// Value names under the service key; each one has a Read method and a Write method below
        /// that use it.
        /// </summary>
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSFLAG = "Status Flag";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSPOLLINGTIME = "Status Polling Time";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_SETTINGS = "Settings";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_VERBOSITY = "Verbosity";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS = "Notifications";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSNOTIFICATIONS = "Status Notifications";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_OFFLINEDEFAULT = "Offline Notification";
        private const string SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_TIMEDEFAULT = "Time Send Notifications(Sec)";

        /// <summary>
        /// Value names under the Mail key. ServerPort, EnableSSL and CDefault are written as
        /// DWORDs, Address To and Attachments as multi-strings, and the rest as strings.
        /// </summary>
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_SERVERNAME = "ServerName";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PORT = "ServerPort";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILSUBJECT = "MailSubject";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILBODY = "MailBody";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_ENCRYPT = "EnableSSL";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USER = "CUsername";
        /// <summary>
        /// Every write of this value in this class stores the output of EncryptStringAES, not the
        /// password as given.
        /// </summary>
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PASS = "CPassword";
        private const string SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USEDEFAULTCRED = "CDefault";
        private const string SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROM = "Address From";
        private const string SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROMDESC = "Address From (Descr)";
        private const string SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_TO = "Address To";
        private const string SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_ATTACHMENT = "Attachments";

        /// <summary>
        /// Full key names for GetValue and SetValue, giving for example
        /// HKEY_LOCAL_MACHINE\SOFTWARE\Custom\CuPrinterStatusMonitorService.
        /// </summary>
        private const string REGKEYPATH_FOR_CUPRINTER_MON_SERVICE = _HKEY_ROOT_NAME + @"\" + SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE;
        private const string REGKEYPATH_FOR_CED_MAILER = _HKEY_ROOT_NAME + @"\" + SUBKEYPATH_FOR_CED_MAILER;

        private const int _ONE = 1;
        #endregion

        #region Constructor

        public RegistryKeys()
        {
            SetDefaultRegistryKeyValues();
        }

        #endregion


        #region Methods

        public void SetDefaultRegistryKeyValues()
        {
        }

        #region region  STATUS BIT MASK

        /// <summary>
        /// Returns the stored status bit mask, creating the key or the value with the
        /// GenericConst.PROP_STATUSMASK default first when either is missing. The other DWORD
        /// readers below follow the same three steps.
        /// </summary>
        public uint RegistryKeysReadStatusFlag()
        {
            // Held as an int so it can be written as a DWORD and so it has the same type as the
            // boxed int a DWORD reads back as.
            int StatusMask = (int)GenericConst.PROP_STATUSMASK;

            // When the key is missing, or KeyExists fails for any reason, the key is created and
            // only this one value is seeded. The other values under the key are seeded later by
            // their own readers through the null branch below.
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSFLAG, StatusMask, RegistryValueKind.DWord);
            }

            // With null as the default, an absent value returns null rather than throwing.
            // GetValue also returns null when the key itself does not exist.
            var _StatusMask = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSFLAG, null);

            if (_StatusMask == null)
            {
                // Registry.SetValue with a full key name creates the key if needed. After this
                // write the next call finds the value and takes the else branch.
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSFLAG,
                                                  StatusMask,
                                                  RegistryValueKind.DWord);
            }
            else
            {
                // A DWORD comes back as a boxed int. A value stored under this name with another
                // kind, such as a string, makes this cast throw InvalidCastException, which
                // nothing here catches.
                StatusMask = (int)_StatusMask;
            }

            // The unchecked cast keeps all 32 bits, so a stored int of -1 is returned as
            // 4294967295 (0xFFFFFFFF) and every bit of the mask stays usable.
            return (uint)StatusMask;
        }

        /// <summary>
        /// Writes only into an existing service key. When the key is missing the method returns
        /// without creating it and without telling the caller, so the value is lost.
        /// </summary>
        public void RegistryKeysWriteStatusFlag(uint StatusBitmask)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSFLAG, StatusBitmask, RegistryValueKind.DWord);
        }

        #endregion

        #region  STATUS POLLING TIME           


        /// <summary>
        /// Same steps as the status flag reader, returning the stored DWORD as an int without a
        /// cast.
        /// </summary>
        public int RegistryKeysReadStatusPollingTime()
        {
            // The default is GenericConst.MINPOLLINGTIME. Any stored int, including zero or a
            // negative number, is returned unchanged, with no comparison against that minimum
            // here.
            int PollingTime = GenericConst.MINPOLLINGTIME;
                        
            if (KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)) == false)
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSPOLLINGTIME, PollingTime, RegistryValueKind.DWord);
            }

            var _PollingTime = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                                 SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSPOLLINGTIME, null);

            if (_PollingTime == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSPOLLINGTIME, 
                                                  PollingTime, 
                                                  RegistryValueKind.DWord);
            }
            else
            {
                PollingTime = (int)_PollingTime;
            }

            return PollingTime;
        }

        /// <summary>
        /// Stores the given int as is, without any range check; it is skipped when the service key
        /// is missing.
        /// </summary>
        public void RegistryKeysWriteStatusPollingTime(int PollingTime)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSPOLLINGTIME, PollingTime, RegistryValueKind.DWord);
        }
        #endregion //END STATUS POLLING TIME

        #region region SETTINGS
        /// <summary>
        /// Returns the settings DWORD, seeding GenericConst.PROP_SETTINGS when the key or the value
        /// is missing. The stored int is reinterpreted as uint in the same way as the status flag.
        /// </summary>
        public uint RegistryKeysReadSettings()
        {
            int Settings = (int)GenericConst.PROP_SETTINGS;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_SETTINGS, Settings, RegistryValueKind.DWord);
            }

            var _Settings = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_SETTINGS, null);
            if (_Settings == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_SETTINGS, Settings, RegistryValueKind.DWord);
            }
            else
            {
                Settings = (int)_Settings;
            }            
            return (uint)Settings;
        }

        /// <summary>
        /// Skipped without notice when the service key does not exist.
        /// </summary>
        public void RegistryKeysWriteSettings(uint Settings)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_SETTINGS, Settings, RegistryValueKind.DWord);
        }
        #endregion

        #region region VERBOSITY
        /// <summary>
        /// Returns the stored verbosity level, seeding StatusLogger.DefaultLevel when the key or
        /// the value is missing.
        /// </summary>
        public int RegistryKeysReadVerbosity()
        {
            int Verbosity = StatusLogger.DefaultLevel;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_VERBOSITY, Verbosity, RegistryValueKind.DWord);
            }

            var _Verbosity = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_VERBOSITY, null);
            if (_Verbosity == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_VERBOSITY, Verbosity, RegistryValueKind.DWord);
            }
            else
            {
                Verbosity = (int)_Verbosity;
            }
            return Verbosity;
        }

        /// <summary>
        /// Takes a uint while the reader returns an int, so a value above int.MaxValue written here
        /// comes back negative from RegistryKeysReadVerbosity.
        /// </summary>
        public void RegistryKeysWriteVerbosity(uint Verbosity)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }


            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_VERBOSITY, Verbosity, RegistryValueKind.DWord);
        }
        #endregion

        #region region NOTIFICATIONS 

        /// <summary>
        /// Returns the notifications DWORD, seeding GenericConst.PROP_NOTIFICATIONS when the key or
        /// the value is missing.
        /// </summary>
        public uint RegistryKeysReadNotifications()
        {
            int Notifications = (int)GenericConst.PROP_NOTIFICATIONS;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, 
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS, Notifications, RegistryValueKind.DWord);
            }

            var _Notifications = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS, null);
            if (_Notifications == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS, Notifications, RegistryValueKind.DWord);
            }
            else
            {
                Notifications = (int)_Notifications;
            }
            return (uint)Notifications;
        }

        /// <summary>
        /// Skipped without notice when the service key does not exist.
        /// </summary>
        public void RegistryKeysWriteNotifications(uint Notifications)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS, Notifications, RegistryValueKind.DWord);
        }
        #endregion

        #region region STATUS NOTIFICATIONS

        /// <summary>
        /// Returns the status-notification mask, which is kept in its own value separate from the
        /// status flag. It seeds GenericConst.PROP_NOTIFICATIONS_STATUSMASK when the key or the
        /// value is missing.
        /// </summary>
        public uint RegistryKeysReadStatusNotifications()
        {
            int StatusNotifications = (int)GenericConst.PROP_NOTIFICATIONS_STATUSMASK;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, 
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSNOTIFICATIONS, StatusNotifications, RegistryValueKind.DWord);
            }

            var _StatusNotifications = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE, SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSNOTIFICATIONS, null);
            if (_StatusNotifications == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSNOTIFICATIONS, StatusNotifications, RegistryValueKind.DWord);
            }
            else
            {
                StatusNotifications = (int)_StatusNotifications;
            }
            return (uint)StatusNotifications;
        }

        /// <summary>
        /// Skipped without notice when the service key does not exist.
        /// </summary>
        public void RegistryKeysWriteStatusNotifications(uint StatusNotifications)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_STATUSNOTIFICATIONS, StatusNotifications, RegistryValueKind.DWord);
        }


        #endregion

        #region region OFFLINE NOTIFICATION

        /// <summary>
        /// Stores the flag as a DWORD through GenericFunctions.BooleanToInt and reads it back
        /// through IntToBoolean, so those two helpers must agree on the mapping for a round trip to
        /// hold.
        /// </summary>
        public bool RegistryKeysReadOfflineNotification()
        {
            bool _OfflineNotification = GenericConst.PROP_NOTIFICATION_OFFLINE;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_OFFLINEDEFAULT, GenericFunctions.BooleanToInt(_OfflineNotification), RegistryValueKind.DWord);
            }

            var OfflineNotification = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                                         SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_OFFLINEDEFAULT, null);
            if (OfflineNotification == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_OFFLINEDEFAULT, GenericFunctions.BooleanToInt(_OfflineNotification), RegistryValueKind.DWord);
            }
            else
            {
                _OfflineNotification = GenericFunctions.IntToBoolean((int)OfflineNotification);
            }
            return _OfflineNotification;
        }

        /// <summary>
        /// Converts the bool with the same BooleanToInt as the reader's default path, so a later
        /// read decodes it through IntToBoolean. It is skipped when the service key is missing.
        /// </summary>
        public void RegistryKeysWriteOfflineNotification(Boolean OfflineNotification)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }

            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_OFFLINEDEFAULT, GenericFunctions.BooleanToInt(OfflineNotification), RegistryValueKind.DWord);
        }
        #endregion

        #region region TIME NOTIFICATIONS

        /// <summary>
        /// Returns the value stored under "Time Send Notifications(Sec)", seeding
        /// GenericConst.PROP_NOTIFICATIONS_TIMEDEFAULT when the key or the value is missing.
        /// </summary>
        public uint RegistryKeysReadTimeNotifications()
        {
            int TimeNotifications = (int)GenericConst.PROP_NOTIFICATIONS_TIMEDEFAULT;

            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE);
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_TIMEDEFAULT, TimeNotifications, RegistryValueKind.DWord);
            }

            var _TimeNotifications = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                                       SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_TIMEDEFAULT, null);
            if (_TimeNotifications == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                                  SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_TIMEDEFAULT, TimeNotifications, RegistryValueKind.DWord);
            }
            else
            {
                TimeNotifications = (int)_TimeNotifications;
            }
            return (uint)TimeNotifications;
        }

        /// <summary>
        /// Skipped without notice when the service key does not exist.
        /// </summary>
        public void RegistryKeysWriteTimeNotifications(uint TimeNotifications)
        {
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CUPRINTER_MON_SERVICE)))
            {
                return;
            }
                                              
            ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CUPRINTER_MON_SERVICE,
                                              SUBKEYNAME_FOR_CUPRINTER_MON_SERVICE_NOTIFICATIONS_TIMEDEFAULT, TimeNotifications, RegistryValueKind.DWord);
        }
        #endregion        

        #region  EMAIL NOTIFICATIONS (SMTP PARAMS)           

        /// <summary>
        /// Builds an SMTPParams from the Mail key. It first seeds every default when the key is
        /// missing, then reads each value in turn, writing back any that is absent and otherwise
        /// copying it into the matching property.
        /// </summary>
        public SMTPParams RegistryKeysReadEmailParams()
        {
            // The returned object starts with its constructor values. Any property whose registry
            // value is missing keeps that value.
            SMTPParams emailParams = new SMTPParams();

            #region write registry defaults if registry key doesn't exists
            // write registry defaults if registry key doesn't exists
            if (!KeyExists(RegistryHive.LocalMachine, (SUBKEYPATH_FOR_CED_MAILER)))
            {
                // On first creation all twelve values are written from the *Default properties.
                // Every read below then finds its value, and each property takes the seeded
                // default.
                ProjectInstaller.CreateNewRegistrySubKey(Registry.LocalMachine, SUBKEYPATH_FOR_CED_MAILER);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_SERVERNAME,
                                                  emailParams.SmtpServerDefault,
                                                  RegistryValueKind.String);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PORT,
                                                  emailParams.PortDefault,
                                                  RegistryValueKind.DWord);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILSUBJECT,
                                                  emailParams.MailSubjectDefault,
                                                  RegistryValueKind.String);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILBODY,
                                                  emailParams.MailBodyDefault,
                                                  RegistryValueKind.String);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_ENCRYPT,
                                                  GenericFunctions.BooleanToInt(emailParams.EnableSSLDefault),
                                                  RegistryValueKind.DWord);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USER,
                                                  emailParams.UsernameDefault,
                                                  RegistryValueKind.String);

                // The default password is stored encrypted with APPKEYNAME and _saltRegistry, the
                // same pair the reader uses to decrypt it.
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PASS,
                                                  GenericFunctions.EncryptStringAES(emailParams.PasswordDefault, APPKEYNAME, GenericFunctions._saltRegistry),
                                                  RegistryValueKind.String);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USEDEFAULTCRED,
                                                  GenericFunctions.BooleanToInt(emailParams.UseDefaultCredentialDefault),
                                                  RegistryValueKind.DWord);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROM,
                                                  emailParams.AddressFromDefault,
                                                  RegistryValueKind.String);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROMDESC,
                                                  emailParams.AddressFromDescriptionDefault,
                                                  RegistryValueKind.String);

                // Recipient and attachment lists are string arrays stored as REG_MULTI_SZ, one
                // entry per string.
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_TO,
                                                  emailParams.AddressToDefault,
                                                  RegistryValueKind.MultiString);

                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_ATTACHMENT,
                                                  emailParams.AttachmentsDefault,
                                                  RegistryValueKind.MultiString);
            }

            #endregion

            #region Write registry keys if don't exists
            ////SMTP SERVER

            var smtpServer = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                               SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_SERVERNAME, null);
            // Reached when the Mail key exists but this value is missing. The default is written
            // back and emailParams.SmtpServer keeps its constructor value.
            if (smtpServer == null)
            {
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_SERVERNAME, emailParams.SmtpServerDefault, RegistryValueKind.String);
            }
            else
            {
                emailParams.SmtpServer = (string)smtpServer;
            }
                        

            ////PORT NUM
            var portNum = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                            SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PORT, null);
            if (portNum == null)
            {
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PORT, emailParams.PortDefault, RegistryValueKind.DWord);
            }
            else
            {
                // ServerPort is a DWORD and arrives as a boxed int; a value stored with another
                // kind makes this cast throw.
                emailParams.Port = (int)portNum;
            }


            ////MAIL SUBJECT
            var mailSubject = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILSUBJECT, null);
            if (mailSubject == null)
            {
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILSUBJECT, emailParams.MailSubjectDefault, RegistryValueKind.String);
            }
            else
            {
                emailParams.MailSubject = (string)mailSubject;
            }


            ////MAIL BODY
            var mailBody = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                             SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILBODY, null);
            if (mailBody == null)
            {
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_MAILBODY, emailParams.MailBodyDefault, RegistryValueKind.String);
            }
            else
            {
                emailParams.MailBody = (string)mailBody;
            }


            ////ENABLE SSL
            var enableSSL = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                              SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_ENCRYPT, null);
            if (enableSSL == null)
            {
                // Writes the object's current EnableSSL property, where the seeding block above
                // wrote EnableSSLDefault, so what gets stored is whatever the constructor set.
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_ENCRYPT, GenericFunctions.BooleanToInt(emailParams.EnableSSL), RegistryValueKind.DWord);
            }
            else
            {
                // The DWORD is decoded with the same IntToBoolean used for the offline
                // notification flag.
                emailParams.EnableSSL = GenericFunctions.IntToBoolean((int)enableSSL);
            }


            ////USERNAME
            var smtpUsername = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USER, null);
            if (smtpUsername == null)
            {
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USER, emailParams.UsernameDefault, RegistryValueKind.String);
            }
            else
            {
                emailParams.Username = (string)smtpUsername;
            }




            ////PASSWORD
            var smtpPassword = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PASS, null);
            if (smtpPassword == null)
            {
                // The missing password is written back encrypted, matching the seeding block, so
                // the stored form is the same either way.
                ProjectInstaller.SetRegistryValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_PASS,
                                                  GenericFunctions.EncryptStringAES(emailParams.PasswordDefault, APPKEYNAME, GenericFunctions._saltRegistry),
                                                  RegistryValueKind.String);
            }
            else
            {
                // The stored string is decrypted with the same APPKEYNAME and salt that every
                // encrypt call in this class uses. A value written as plain text by another tool
                // goes through DecryptStringAES just the same.
                emailParams.Password = GenericFunctions.DecryptStringAES((string)smtpPassword, APPKEYNAME, GenericFunctions._saltRegistry);
            }





            ////////////////////////////      READ REGISTRY ENTRIES
            var UseDefaultCredential  = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                           SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USEDEFAULTCRED, null);
            if (UseDefaultCredential == null)
            {
                // Written through Registry.SetValue directly, not
                // ProjectInstaller.SetRegistryValue, using the object's current
                // UseDefaultCredential as the value.
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_SMTPCONFIG_USEDEFAULTCRED,
                                                  GenericFunctions.BooleanToInt(emailParams.UseDefaultCredential),
                                                  RegistryValueKind.DWord);
            }
            else
            {
                // CDefault is decoded with IntToBoolean like the other flag DWORDs.
                emailParams.UseDefaultCredential = GenericFunctions.IntToBoolean((int)UseDefaultCredential);
            }



            // From here on, missing values are written back from the object's current properties,
            // not from the *Default properties used in the seeding block.
            var AddressFrom = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROM, null);
            if (AddressFrom == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROM,
                                                  emailParams.AddressFrom,
                                                  RegistryValueKind.String);
            }
            else
            {
                emailParams.AddressFrom = (string)AddressFrom;
            }


            // The display name for the sender is kept separately from the address itself.
            var AddressFromDescription = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                           SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROMDESC, null);
            if (AddressFromDescription == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_FROMDESC,
                                                  emailParams.AddressFromDescription,
                                                  RegistryValueKind.String);
            }
            else
            {
                emailParams.AddressFromDescription = (string)AddressFromDescription;
            }

            // Address To is a REG_MULTI_SZ and reads back as a string array.
            var AddressTo = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                               SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_TO, null);
            if (AddressTo == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CED_MAILER, 
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_TO,
                                                  emailParams.AddressTo,
                                                  RegistryValueKind.MultiString);
            }
            else
            {
                // A value stored as a single string rather than a multi-string would come back as
                // a string, and this cast would throw InvalidCastException.
                emailParams.AddressTo = (string[])AddressTo;
            }


            // Attachments is a REG_MULTI_SZ list, read and written the same way as Address To.
            var Attachments = Microsoft.Win32.Registry.GetValue(REGKEYPATH_FOR_CED_MAILER,
                                                                SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_ATTACHMENT, null);
            if (Attachments == null)
            {
                Microsoft.Win32.Registry.SetValue(REGKEYPATH_FOR_CED_MAILER,
                                                  SUBKEYNAME_FOR_CED_MAILER_MAILADDRESS_ATTACHMENT,
                                                  emailParams.Attachments,
                                                  RegistryValueKind.MultiString);
            }
            else
            {
                // Same cast rule as Address To: a non-multi-string value here throws.
                emailParams.Attachments = (string[])Attachments;
            }


            #endregion
            // Every property now holds either the stored value or its constructor value, and every
            // missing value has been written back to the registry.
            return emailParams;
        }


        #endregion //END EMAIL NOTIFICATIONS (SMTP PARAMS)




        ////REGISTRY INSTALLER READ/WRITE
        public static bool KeyExists(RegistryHive rh, string strRegPath)
        {
            // Any exception, not only an absent key, turns into false, so the Read methods above
            // treat a key they cannot open as missing and go on to create it.
            try
            {
                RegistryKey rkLocal = null;

                // LocalMachine, CurrentUser and ClassesRoot map to their own roots. Any other
                // RegistryHive, such as CurrentConfig, falls through to Registry.Users.
                if (rh == RegistryHive.LocalMachine)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.LocalMachine, strRegPath, true);
                }
                else if (rh == RegistryHive.CurrentUser)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.CurrentUser, strRegPath, true);
                }
                else if (rh == RegistryHive.ClassesRoot)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.ClassesRoot, strRegPath, true);
                }
                else
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.Users, strRegPath, true);
                }

                if (rkLocal == null)
                    return false;

                // The handle is opened only to test for the key, and is closed before the method
                // returns true.
                rkLocal.Close();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Deletes a registry key and returns true, or returns false when strRegPath cannot be
        /// opened or any step throws. It uses the same hive mapping as KeyExists.
        /// </summary>
        public static bool DeleteKeyAndSubKeys(RegistryHive rh, string strRegPath, string strKey)
        {
            try
            {
                RegistryKey rkLocal = null;

                if (rh == RegistryHive.LocalMachine)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.LocalMachine, strRegPath, true);
                }
                else if (rh == RegistryHive.CurrentUser)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.CurrentUser, strRegPath, true);
                }
                else if (rh == RegistryHive.ClassesRoot)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.ClassesRoot, strRegPath, true);
                }
                else
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.Users, strRegPath, true);
                }

                // A path that does not open stops here with false, before anything is deleted.
                if (rkLocal == null)
                    return false;

                // With a null strKey, strRegPath itself is removed, as the last child of its parent
                // path. With a non-null strKey, only that child key is removed.
                if (strKey == null)
                {
                    rkLocal.Close();
                    // For example, "SOFTWARE\Custom\X" has its last backslash at index 15, giving
                    // parent "SOFTWARE\Custom" and child "X". With no backslash, cut is -1, the
                    // parent path is empty, and the child is the whole string.
                    int cut = strRegPath.LastIndexOf('\\');
                    // The recursive call passes a non-null key, so it goes down the other branch
                    // and recurses no further.
                    return DeleteKeyAndSubKeys(rh, strRegPath.Substring(0, Math.Max(cut, 0)), strRegPath.Substring(cut + 1));
                }
                else if (!ProjectInstaller.KeyIsNullOrEmpty(strKey))
                    ProjectInstaller.DeleteRegistrySubKeyIfExists(rkLocal, strKey);

                // Reached after the child was handed to DeleteRegistrySubKeyIfExists, or after a
                // name that KeyIsNullOrEmpty rejects; in the second case nothing is deleted and
                // the method still returns true.
                rkLocal.Close();
            }
            catch (Exception)
            {
                // Any failure while opening or deleting is reported only as false, and the
                // exception is discarded.
                return false;
            }

            return true;
        }


        /// <summary>
        /// Returns the names of the immediate subkeys of strRegPath relative to that path. It opens
        /// the key without the extra flag passed in the other helpers, and uses the same hive
        /// mapping.
        /// </summary>
        public static string[] EnumSubKeys(RegistryHive rh, string strRegPath)
        {
            RegistryKey rkLocal = null;
            RegistryKey rkCurrent;
            List<string> list = new List<string>();

            try
            {
                if (rh == RegistryHive.LocalMachine)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.LocalMachine, strRegPath);
                }
                else if (rh == RegistryHive.CurrentUser)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.CurrentUser, strRegPath);
                }
                else if (rh == RegistryHive.ClassesRoot)
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.ClassesRoot, strRegPath);
                }
                else
                {
                    rkLocal = ProjectInstaller.OpenRegKey(Registry.Users, strRegPath);
                }
                
                // One handle is opened per name below, so a long list costs one open and one close
                // per subkey.
                string[] keys = ProjectInstaller.GetSubregistryKeyNames(rkLocal);
                for (int i = 0; i < keys.Length; i++)
                {
                    string ky;
                    // Each subkey handle opened here is only used for its Name, then closed.
                    rkCurrent = ProjectInstaller.GetRegistrySubkey(rkLocal, keys[i]);

                    ky = rkCurrent.Name;
                    rkCurrent.Close();
                    // Name is the full path, so the prefix up to and including strRegPath and its
                    // trailing backslash is cut off. For example, with strRegPath
                    // "SOFTWARE\Custom" and Name "HKEY_LOCAL_MACHINE\SOFTWARE\Custom\Mail",
                    // IndexOf gives 19, then 19 + 15 + 1 = 35, and Substring(35) leaves "Mail".
                    int loc = (ky.IndexOf(strRegPath) + strRegPath.Length + 1);
                    ky =  ky.Substring(loc);
                    list.Add(ky);
                }
                rkLocal.Close();
            }
            catch (Exception)
            {
                // On any failure the parent handle is closed, and the names gathered before the
                // failure are still returned, possibly none.
                if (rkLocal != null)
                    rkLocal.Close();
            }

            // Returns an empty array, never null, when the key has no subkeys or cannot be opened.
            return list.ToArray();
        }
        #endregion
    }
}
