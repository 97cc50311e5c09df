/*
 * Discovers Windows printers through WMI and the registry, reads and writes their spooler state
 * through Win32 print calls, and converts raw device status codes into service flag bits.
 * Discovery starts from GetInstalledPrinters or BuildPrinterInfos, which filter printers by port
 * kind and by driver checks (IsDriverListed, ContainsPrinterDriver, GetDriverType) and return
 * PrinterInfo arrays. Each spooler helper opens a printer handle by name, queries or sets one info
 * level, and releases the buffer and handle on both success and error paths. ApplyPrinterStatus
 * ties the pieces together: it translates a device status with TranslateStatusCode, adjusts it by
 * settings bits, and writes the result with SetPrinterStatus. All members are static, and the only
 * shared state is the two static fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using CuPrinterStatusMonitorService;

namespace Logging
{
    internal sealed partial class PrinterDiscovery
    {
        private static RegistryKeys _rkeys = new RegistryKeys();
        /// <summary>
        /// Driver file names that ContainsPrinterDriver compares, upper-cased, against each file
        /// listed for a matching driver; a match on any one entry is enough.
        /// </summary>
        private static string[] _sCompanyDrivers = new string[] { "", "", "" };

        /// <summary>
        /// Wraps GetPrinterNames so that any failure, such as a WMI connection error, yields an
        /// empty array instead of an exception, so callers cannot tell "no printers" from "query
        /// failed".
        /// </summary>
        public static string[] TryGetPrinterNames()
        {
            string[] tempList = null;
            try
            {
                tempList = GetPrinterNames();
            }
            catch (Exception) { tempList = new string[0]; }
            return tempList;
        }

        /// <summary>
        /// Projects the names out of GetInstalledPrinters in the same order, so it returns only
        /// printers that passed that method's driver and port filters; unlike TryGetPrinterNames,
        /// it lets exceptions propagate.
        /// </summary>
        public static string[] GetPrinterNames()
        {
            return Array.ConvertAll(GetInstalledPrinters(), printer => printer.PrinterName);
        }

        #region Get List of Printer

        /// <summary>
        /// Connects to the local default WMI namespace with impersonation and enabled privileges,
        /// then walks every Win32_Printer instance. A printer is returned only if a boolean
        /// property read first is true, its driver passes IsDriverListed against
        /// GenericConst.COMPANY_DRIVERS, and its port name matches the USB or serial test. Printers
        /// that match neither port test are logged but left out. The result can be empty but is
        /// never null, and Connect or query failures throw to the caller.
        /// </summary>
        public static PrinterInfo[] GetInstalledPrinters()
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection = null;
            string sPName, sPPort, spDriverName;
            PrinterInfo pInfo;

            // Set when at least one printer is added, so the "no printer" log entry below is
            // written only for an empty result.
            bool printerFound = false;
            List<PrinterInfo> tempPrinterList = new List<PrinterInfo>();
            List<string> listCompanyDrivers = new List<string>();

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "SELECT * FROM Win32_Printer";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

            queryCollection = searcher.Get();

            // Counts every enumerated instance, including the ones skipped below, so the number in
            // each log line is the printer's position in the WMI result, starting at 1.
            int nCounter = 0;

            // The enumeration runs while holding the collection's SyncRoot, so it waits on any
            // other code that locks that same object.
            lock (queryCollection.SyncRoot)
            {
                foreach (ManagementObject mo in queryCollection)
                {
                    nCounter++;

                    // Convert.ToBoolean maps a null property value to false, so an instance that
                    // lacks the property is skipped just like one where it is false.
                    if (!Convert.ToBoolean(mo.GetPropertyValue("")))
                        continue;

                    // The driver filter runs before any logging, so printers with unlisted drivers
                    // leave no trace in the log.
                    if (!IsDriverListed((string)mo.GetPropertyValue("DriverName"), Custom.CuPrinterStatusMonitorService.GenericConst.COMPANY_DRIVERS))
                        continue;

                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "");
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                                    nCounter + "" + (string)mo.GetPropertyValue(""));
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                                    nCounter + "" + (string)mo.GetPropertyValue(""));
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                                    nCounter + "" + (string)mo.GetPropertyValue(""));
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                                    nCounter + "" + (bool)mo.GetPropertyValue(""));

                    sPName = (string)mo.GetPropertyValue("Name");
                    spDriverName = (string)mo.GetPropertyValue("DriverName");
                    sPPort = (string)mo.GetPropertyValue("PortName");

                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                                    "**** New Printer Founded **** " + sPName +
                                    ". USING DRIVER:" + spDriverName + "");

                    listCompanyDrivers.Add(spDriverName);

                    pInfo = new PrinterInfo();
                    pInfo.PrinterName = sPName;
                    pInfo.DriverName = spDriverName;

                    // Ports are classified by substring. The USB test is checked first, so a port
                    // name that satisfies both tests is recorded as USB, and each branch ends with
                    // continue so no later test runs after a match.
                    if (sPPort.IndexOf("") != -1)
                    {
                        // USB
                        pInfo.PortType = PrinterInfo.PTYPE.USB;
                        tempPrinterList.Add(pInfo);
                        printerFound = true;
                        continue;
                    }

                    if (sPPort.IndexOf("") != -1)
                    {
                        // SERIAL
                        pInfo.PortType = PrinterInfo.PTYPE.COM;
                        tempPrinterList.Add(pInfo);
                        printerFound = true;
                        continue;
                    }
                }
            }

            // Runs a full garbage collection after enumeration, before the result array is built,
            // so the WMI objects enumerated above can be reclaimed.
            GC.Collect();
            if (!printerFound)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "GetPrinterList(): No Printer Founded, Aseer Check, Get Printer List ");
            }
            return tempPrinterList.ToArray();
        }

        #endregion

        #region Check Installed Company Driver

        /// <summary>
        /// Returns true only when a registry value for the driver contains sDriverList, compared
        /// case-insensitively. The base key path is chosen by whether OSManager reports a 64-bit
        /// system, and then the driver name is appended. A null list, a missing key or value, any
        /// exception from the registry read, or a value shorter than two characters all give false.
        /// Example: a value "ABC Driver v2" with a list of "abc" upper-cases to "ABC DRIVER V2",
        /// which contains "ABC", so the result is true.
        /// </summary>
        public static bool IsDriverListed(string pDriverName, string sDriverList)
        {
            string keyPath = null;
            string keyValue = null;

            if (sDriverList == null)
                return false;

            if (OSManager.GetSystemVersion().Is64Bit)
                keyPath = "";
            else
                keyPath = "";

            keyPath = keyPath + "" + pDriverName;
            try
            {
                // Registry.GetValue returns the supplied default (null here) when the value is
                // absent and null when the key is absent, so both cases reach the null check
                // below; thrown exceptions are swallowed with keyValue still null.
                keyValue = (string)Registry.GetValue(keyPath, "", null);
            }
            catch (Exception)
            {
            }

            if (keyValue == null)
                return false;

            if (keyValue.Length < 2)
                return false;

            // The match may occur at any position in the value, not only at its start.
            if (keyValue.ToUpper().IndexOf(sDriverList.ToUpper()) != -1)
                return true;

            return false;
        }

        /// <summary>
        /// Scans WMI driver instances with the query set here and stops at the first one whose name
        /// starts with pDriverName plus the fixed suffix. For that driver, it compares every file
        /// name in the string array property it reads, upper-cased, with each _sCompanyDrivers
        /// entry, and returns true on the first exact match or false otherwise. Later drivers with
        /// the same prefix are never examined, because the loop returns after the first. When no
        /// driver matches at all, it logs and returns false.
        /// </summary>
        public static bool ContainsPrinterDriver(string pDriverName)
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection;

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                string sDrvName = (string)mo.GetPropertyValue("");
                // IndexOf(...) == 0 means the searched text starts the driver name; a match
                // elsewhere in the name does not count.
                if (sDrvName.IndexOf(pDriverName + "") != 0)
                    continue;

                string[] driverFiles = (string[])mo.GetPropertyValue("");
                for (int i = 0; i < driverFiles.Length; i++)
                {
                    string sFile = driverFiles[i].ToUpper();
                    for (int j = 0; j < _sCompanyDrivers.Length; j++)
                    {
                        // string.Compare with both sides upper-cased gives a case-insensitive
                        // whole-name match, so a partial file name does not match.
                        if (string.Compare(_sCompanyDrivers[j].ToUpper(), sFile) == 0)
                        {
                            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "" + pDriverName + "");
                            return true;
                        }
                    }
                }
                // Reached only for the first driver that passed the name test, so that driver's
                // files alone decide the result.
                return false;
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pDriverName + "");
            return false;
        }

        #endregion

        #region Spooler Printer Info

        /// <summary>
        /// Opens the printer by name with use access and reads level-2 information with the
        /// two-call pattern: the first call sizes the buffer and the second fills it. It reports
        /// the printer as unavailable when the work-offline attribute bit (0x400) is set. Any
        /// failure to open, allocate or marshal returns false, so false means either offline or
        /// unreadable. The buffer and handle are released on both the normal and exception paths.
        /// </summary>
        public static bool IsPrinterAvailable(string pPrinterName)
        {
            Win32.PRINTER_DEFAULTS printerDefaults = new Win32.PRINTER_DEFAULTS();
            Win32.PRINTER_INFO_2 printerInfo = new Win32.PRINTER_INFO_2();
            IntPtr hPrinter = IntPtr.Zero;
            int nNeeded = 0;
            bool bAvailable = false;
            IntPtr pBuffer = IntPtr.Zero;

            printerDefaults.DesiredAccess = Win32.PRINTER_ACCESS_USE;
            try
            {
                if (Win32.OpenPrinter(pPrinterName, out hPrinter, ref printerDefaults) == 0)
                    return false;

                // With a null buffer and zero size, GetPrinter only reports the needed byte count
                // in nNeeded, and its return value is ignored.
                Win32.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nNeeded);
                pBuffer = Marshal.AllocHGlobal(nNeeded);
                if (pBuffer == IntPtr.Zero)
                {
                    Win32.ClosePrinter(hPrinter);
                    return false;
                }

                Win32.GetPrinter(hPrinter, 2, pBuffer, nNeeded, out nNeeded);
                // Attributes is read from this copy before the buffer is freed below.
                printerInfo = (Win32.PRINTER_INFO_2)Marshal.PtrToStructure(pBuffer, typeof(Win32.PRINTER_INFO_2));

                // work offline attribute
                if ((printerInfo.Attributes & 1024u) != 0)
                    bAvailable = false;
                else
                    bAvailable = true;

                // Cleanup on the success path; the catch block repeats it inside its own try so
                // that a failing release cannot escape.
                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pBuffer);
                if (hPrinter != IntPtr.Zero)
                    Win32.ClosePrinter(hPrinter);
            }
            catch (Exception)
            {
                try
                {
                    if (pBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(pBuffer);
                    if (hPrinter != IntPtr.Zero)
                        Win32.ClosePrinter(hPrinter);
                }
                catch (Exception)
                {
                }
                return false;
            }
            return bAvailable;
        }

        /// <summary>
        /// Performs the same open and level-2 read as IsPrinterAvailable and returns the spooler's
        /// job count for the printer. A failure to open, allocate or read yields 0, which callers
        /// cannot distinguish from an empty queue.
        /// </summary>
        public static int GetPrinterJobCount(string pPrinterName)
        {
            Win32.PRINTER_DEFAULTS printerDefaults = new Win32.PRINTER_DEFAULTS();
            Win32.PRINTER_INFO_2 printerInfo = new Win32.PRINTER_INFO_2();
            IntPtr hPrinter = IntPtr.Zero;
            int nNeeded = 0;
            IntPtr pBuffer = IntPtr.Zero;
            int nJobs = 0;

            printerDefaults.DesiredAccess = Win32.PRINTER_ACCESS_USE;
            try
            {
                if (Win32.OpenPrinter(pPrinterName, out hPrinter, ref printerDefaults) == 0)
                    return 0;

                Win32.GetPrinter(hPrinter, 2, IntPtr.Zero, 0, out nNeeded);
                pBuffer = Marshal.AllocHGlobal(nNeeded);
                if (pBuffer == IntPtr.Zero)
                {
                    Win32.ClosePrinter(hPrinter);
                    return 0;
                }

                Win32.GetPrinter(hPrinter, 2, pBuffer, nNeeded, out nNeeded);
                printerInfo = (Win32.PRINTER_INFO_2)Marshal.PtrToStructure(pBuffer, typeof(Win32.PRINTER_INFO_2));

                // cJobs is unsigned in the structure; the cast to int keeps the value for any
                // count up to int.MaxValue.
                nJobs = (int)printerInfo.cJobs;

                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pBuffer);
                if (hPrinter != IntPtr.Zero)
                    Win32.ClosePrinter(hPrinter);
            }
            catch (Exception)
            {
                try
                {
                    if (pBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(pBuffer);
                    if (hPrinter != IntPtr.Zero)
                        Win32.ClosePrinter(hPrinter);
                }
                catch (Exception)
                {
                }
                return 0;
            }
            return nJobs;
        }

        /// <summary>
        /// Reads the printer's level-6 status word with the size-then-fill pattern. Unlike the two
        /// methods above, failures throw: an open failure gives ERR_OPEN_PRINTER, a zero allocation
        /// gives ERR_MEM_ALLOCATION, and any other exception is wrapped as ERR_GENERIC with the
        /// original text. The buffer and handle are released before any exception leaves.
        /// </summary>
        public static uint GetPrinterStatus(string pPrinterName)
        {
            Win32.PRINTER_DEFAULTS printerDefaults = new Win32.PRINTER_DEFAULTS();
            Win32.PRINTER_INFO_6 printerInfo = new Win32.PRINTER_INFO_6();
            IntPtr hPrinter = IntPtr.Zero;
            int nNeeded = 0;
            uint nStatus = 0;
            IntPtr pBuffer = IntPtr.Zero;

            printerDefaults.DesiredAccess = Win32.PRINTER_ACCESS_USE;
            try
            {
                if (Win32.OpenPrinter(pPrinterName, out hPrinter, ref printerDefaults) == 0)
                    throw new ServiceException(ServiceException.ServiceError.ERR_OPEN_PRINTER);

                Win32.GetPrinter(hPrinter, 6, IntPtr.Zero, 0, out nNeeded);
                pBuffer = Marshal.AllocHGlobal(nNeeded);
                if (pBuffer == IntPtr.Zero)
                {
                    Win32.ClosePrinter(hPrinter);
                    throw new ServiceException(ServiceException.ServiceError.ERR_MEM_ALLOCATION);
                }

                Win32.GetPrinter(hPrinter, 6, pBuffer, nNeeded, out nNeeded);
                printerInfo = (Win32.PRINTER_INFO_6)Marshal.PtrToStructure(pBuffer, typeof(Win32.PRINTER_INFO_6));

                nStatus = printerInfo.Status;

                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pBuffer);
                if (hPrinter != IntPtr.Zero)
                    Win32.ClosePrinter(hPrinter);
            }
            catch (Exception e)
            {
                try
                {
                    if (pBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(pBuffer);
                    if (hPrinter != IntPtr.Zero)
                        Win32.ClosePrinter(hPrinter);
                }
                catch (Exception)
                {
                }
                // A ServiceException keeps its own error code.
                if (e is ServiceException)
                    throw;
                // Non-service exceptions, including marshaling errors, become ERR_GENERIC carrying
                // e.ToString(), so the original message and stack trace survive in the text.
                throw new ServiceException(ServiceException.ServiceError.ERR_GENERIC, e.ToString());
            }
            return nStatus;
        }

        /// <summary>
        /// Writes nStatus as the printer's level-6 status through SetPrinter with command 0, after
        /// opening the printer with full access. An open failure throws ERR_OPEN_PRINTER, an
        /// exception from the SetPrinter call throws ERR_SET_PRINTER, and anything else becomes
        /// ERR_GENERIC. ApplyPrinterStatus calls it with translated flag bits.
        /// </summary>
        public static void SetPrinterStatus(string pPrinterName, uint nStatus)
        {
            Win32.PRINTER_DEFAULTS printerDefaults = new Win32.PRINTER_DEFAULTS();
            Win32.PRINTER_INFO_6 printerInfo = new Win32.PRINTER_INFO_6();
            IntPtr hPrinter = IntPtr.Zero;
            IntPtr pBuffer = IntPtr.Zero;

            // SetPrinter needs administrative rights on the handle, which use access alone does
            // not grant.
            printerDefaults.DesiredAccess = Win32.PRINTER_ALL_ACCESS;
            try
            {
                if (Win32.OpenPrinter(pPrinterName, out hPrinter, ref printerDefaults) == 0)
                    throw new ServiceException(ServiceException.ServiceError.ERR_OPEN_PRINTER);

                printerInfo.Status = nStatus;
                // The buffer is sized from the managed structure, which at level 6 holds only the
                // status word.
                pBuffer = Marshal.AllocHGlobal(Marshal.SizeOf(printerInfo));
                Marshal.StructureToPtr(printerInfo, pBuffer, true);

                try
                {
                    Win32.SetPrinter(hPrinter, 6u, pBuffer, 0u);
                }
                catch (Exception e)
                {
                    if (pBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(pBuffer);
                    if (hPrinter != IntPtr.Zero)
                        Win32.ClosePrinter(hPrinter);
                    // Released here, so the outer catch does not release them again.
                    pBuffer = IntPtr.Zero;
                    hPrinter = IntPtr.Zero;
                    throw new ServiceException(ServiceException.ServiceError.ERR_SET_PRINTER, e.ToString());
                }

                if (pBuffer != IntPtr.Zero)
                    Marshal.FreeHGlobal(pBuffer);
                if (hPrinter != IntPtr.Zero)
                    Win32.ClosePrinter(hPrinter);
            }
            catch (Exception e)
            {
                try
                {
                    if (pBuffer != IntPtr.Zero)
                        Marshal.FreeHGlobal(pBuffer);
                    if (hPrinter != IntPtr.Zero)
                        Win32.ClosePrinter(hPrinter);
                }
                catch (Exception)
                {
                }
                // A ServiceException keeps its own error code.
                if (e is ServiceException)
                    throw;
                throw new ServiceException(ServiceException.ServiceError.ERR_GENERIC, e.ToString());
            }
        }

        #endregion

        #region WMI Printer Support

        /// <summary>
        /// Escapes a value for a quoted WQL string literal: backslashes are doubled first, and then
        /// each single quote gets a backslash. The order matters, because escaping quotes first
        /// would have their new backslash doubled too. Example: a'b\c becomes a\'b\\c. A null value
        /// passes through unchanged.
        /// </summary>
        private static string EscapeWql(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace("'", "\\'");
        }

        /// <summary>
        /// Runs the name query with the escaped printer name and reports whether WMI returned any
        /// instance, logging the count when one is found. Connection and query errors propagate.
        /// BuildPrinterInfos calls it first for each name.
        /// </summary>
        public static bool IsPrinterRegistered(string pPrinterName)
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection = null;

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "" + EscapeWql(pPrinterName) + "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            if (queryCollection.Count == 0)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pPrinterName + "");
                return false;
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause,
                "" + pPrinterName + "" + queryCollection.Count);
            return true;
        }

        /// <summary>
        /// Enumerates every Win32_Service and returns the PathName of the first service whose Name
        /// starts with pPrinterName plus the fixed suffix, or null if none does. GetDriverType
        /// passes a driver name here, so the parameter holds whatever name the caller wants
        /// matched.
        /// </summary>
        public static string FindServicePath(string pPrinterName)
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection;
            string sServName = null;
            string servicePath = null;

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "SELECT * FROM Win32_Service";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            lock (queryCollection.SyncRoot)
            {
                foreach (ManagementObject mo in queryCollection)
                {
                    sServName = (string)mo.GetPropertyValue("Name");
                    // This is a prefix test, as in ContainsPrinterDriver: IndexOf returning 0
                    // means the name begins with the searched text.
                    if (sServName.IndexOf(pPrinterName + "") == 0)
                    {
                        servicePath = (string)mo["PathName"];
                        GC.Collect();
                        break;
                    }
                }
            }

            GC.Collect();
            return servicePath;
        }

        /// <summary>
        /// Looks up the printer by its escaped name and, for the first instance returned, stores
        /// its DriverName into pDriverName and returns its PortName. When nothing matches, it logs,
        /// returns null and leaves pDriverName as the caller passed it. BuildPrinterInfos relies on
        /// both outputs: the port for classification and the driver for the type checks.
        /// </summary>
        public static string FindDriverName(string pPrinterName, ref string pDriverName)
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection;
            string sPPort = null;

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "" + EscapeWql(pPrinterName) + "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                string sPName = (string)mo.GetPropertyValue("Name");
                sPPort = (string)mo.GetPropertyValue("PortName");
                pDriverName = (string)mo.GetPropertyValue("DriverName");
                return sPPort;
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pPrinterName + "");
            return null;
        }

        /// <summary>
        /// Invokes one of two WMI methods, chosen by bFirstMethod, on every instance the name query
        /// returns, and then logs once. The methods are called with no arguments and their return
        /// values are not read; a name with no match just logs.
        /// </summary>
        public static void RemovePrinterJobs(string pPrinterName, bool bFirstMethod)
        {
            ManagementScope scope = null;
            ConnectionOptions options = null;
            SelectQuery query = null;
            ManagementObjectSearcher searcher = null;
            ManagementObjectCollection queryCollection = null;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "" + EscapeWql(pPrinterName) + "";

            searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                if (bFirstMethod)
                    mo.InvokeMethod("", null);
                else
                    mo.InvokeMethod("", null);
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pPrinterName + "");
        }

        /// <summary>
        /// Reads a numeric status property from the first instance that matches the printer name,
        /// logs it, and returns true only when that value is 8. When no instance matches, it logs
        /// and returns false; later instances are never read.
        /// </summary>
        public static bool IsDeviceReady(string pPrinterName)
        {
            SelectQuery query = null;
            ManagementObjectCollection queryCollection = null;
            ushort nDeviceStatus = 0;

            ManagementScope scope = null;
            ConnectionOptions options;

            options = new ConnectionOptions();
            options.Impersonation = ImpersonationLevel.Impersonate;
            scope = new ManagementScope(ManagementPath.DefaultPath, options);
            scope.Options.EnablePrivileges = true;
            scope.Connect();

            query = new SelectQuery();
            query.QueryString = "" + EscapeWql(pPrinterName) + "";

            ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);
            queryCollection = searcher.Get();

            foreach (ManagementObject mo in queryCollection)
            {
                nDeviceStatus = (ushort)mo.GetPropertyValue("");
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "" + nDeviceStatus + "");

                if (nDeviceStatus != 8)
                    return false;

                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "");
                return true;
            }

            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pPrinterName + "");
            return false;
        }

        /// <summary>
        /// Delegates to IPAddress.TryParse, so any text that parses as an IPv4 or IPv6 address
        /// counts; the parsed value is discarded.
        /// </summary>
        private static bool IsIPAddress(string sAddress)
        {
            IPAddress address = null;
            return IPAddress.TryParse(sAddress, out address);
        }

        /// <summary>
        /// Builds PrinterInfo entries for the given names, keeping their order. It skips, with a
        /// log entry, every name that is not registered in WMI, has an unrecognised port kind,
        /// fails the driver check, or has a port type outside nPortTypes. Each kept entry gets its
        /// name, driver, driver type and port type set and an interface number of 0, and serial
        /// entries also get PortData. Every name costs several WMI queries, including a full
        /// service scan inside GetDriverType.
        /// </summary>
        public static PrinterInfo[] BuildPrinterInfos(string[] pPrinterNames, int nPortTypes)
        {
            PrinterInfo pInfo;
            string spDriverName, sPPort;
            List<PrinterInfo> tempPrinterList = new List<PrinterInfo>();

            for (int i = 0; i < pPrinterNames.Length; i++)
            {
                if (!IsPrinterRegistered(pPrinterNames[i]))
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "" + pPrinterNames[i] + "");
                    continue;
                }

                pInfo = new PrinterInfo();
                pInfo.PrinterName = pPrinterNames[i];
                spDriverName = "";

                sPPort = FindDriverName(pInfo.PrinterName, ref spDriverName);
                pInfo.DriverName = spDriverName;
                pInfo.LMDriverType = GetDriverType(spDriverName);

                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun,
                    "" + pPrinterNames[i] + "" + pInfo.LMDriverType);

                // Ports are classified in this order: USB test, serial test, then IP address. The
                // first match wins, and any other port kind skips the printer.
                if (sPPort.IndexOf("") != -1)
                {
                    // USB
                    pInfo.PortType = PrinterInfo.PTYPE.USB;
                    pInfo.InterfaceNumber = 0;
                }
                else if (sPPort.IndexOf("") != -1)
                {
                    // SERIAL
                    pInfo.PortType = PrinterInfo.PTYPE.COM;
                    // Serial ports keep an edited copy of the port name in PortData; the other
                    // port kinds leave it unset.
                    pInfo.PortData = sPPort.Replace("", "");
                    pInfo.InterfaceNumber = 0;
                }
                else if (IsIPAddress(sPPort))
                {
                    pInfo.PortType = PrinterInfo.PTYPE.ETH;
                    pInfo.InterfaceNumber = 0;
                }
                else
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart,
                        "" + pPrinterNames[i] + "" + sPPort + "");
                    continue;
                }

                // The driver file check is skipped for network printers and for CED drivers, so
                // only a non-IP, non-CED printer must pass ContainsPrinterDriver. IsIPAddress is
                // evaluated again here on the same port text and gives the same answer as in the
                // branch above.
                if (!IsIPAddress(sPPort) && pInfo.LMDriverType != PrinterInfo.LMTYPE.CED && !ContainsPrinterDriver(pInfo.DriverName))
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart,
                        "" + pPrinterNames[i] + "" + pInfo.DriverName + "");
                    continue;
                }

                // nPortTypes is a bit mask tested against the port type's integer value. Example:
                // if the USB and COM values are distinct bits and nPortTypes holds only the USB
                // bit, a COM printer gives zero here and is logged and dropped.
                if ((nPortTypes & (int)pInfo.PortType) != 0)
                {
                    tempPrinterList.Add(pInfo);
                }
                else
                {
                    StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart,
                        "" + pPrinterNames[i] + "" + sPPort + "");
                }
            }

            return tempPrinterList.ToArray();
        }

        #endregion

        #region Driver Parameters Support

        /// <summary>
        /// Classifies a driver as CED or OLD. It finds the service path for the driver name,
        /// resolves that path through the registry to a file name, and checks whether the file's
        /// version description contains GenericConst.FILE_DESCR_CUSTOM_CEDLM. Any missing step,
        /// null description or exception falls back to OLD, so OLD is also the result when nothing
        /// could be read.
        /// </summary>
        public static PrinterInfo.LMTYPE GetDriverType(string pDriverName)
        {
            string driverPath = FindServicePath(pDriverName);
            if (string.IsNullOrEmpty(driverPath))
                return PrinterInfo.LMTYPE.OLD;

            string driverFile = GetServiceName(driverPath);
            if (string.IsNullOrEmpty(driverFile))
                return PrinterInfo.LMTYPE.OLD;

            try
            {
                // The file name is prefixed with a fixed path before reading;
                // FileVersionInfo.GetVersionInfo throws for a missing file, and the catch turns
                // that into OLD.
                FileVersionInfo versionInfos = FileVersionInfo.GetVersionInfo("" + driverFile);

                if (versionInfos == null)
                    return PrinterInfo.LMTYPE.OLD;

                if (versionInfos.FileDescription == null)
                    return PrinterInfo.LMTYPE.OLD;

                // The description test is a case-sensitive substring search, so the marker may
                // appear anywhere in the text.
                if (versionInfos.FileDescription.IndexOf(Custom.CuPrinterStatusMonitorService.GenericConst.FILE_DESCR_CUSTOM_CEDLM) == -1)
                {
                    return PrinterInfo.LMTYPE.OLD;
                }
                else
                {
                    return PrinterInfo.LMTYPE.CED;
                }
            }
            catch (Exception)
            {
                return PrinterInfo.LMTYPE.OLD;
            }
        }

        /// <summary>
        /// Reads one registry value under a key formed by appending pDriverPath to a fixed base. It
        /// returns null for an empty input, a missing key or value, a read exception, or an empty
        /// value.
        /// </summary>
        public static string GetServiceName(string pDriverPath)
        {
            if (string.IsNullOrEmpty(pDriverPath))
                return null;

            string retValue = null;
            string keyPath = "" + pDriverPath;
            try
            {
                retValue = (string)Registry.GetValue(keyPath, "", null);
            }
            catch (Exception)
            {
            }

            if (string.IsNullOrEmpty(retValue))
                return null;

            return retValue;
        }

        #endregion

        #region Status Translation

        /// <summary>
        /// Converts a raw device status word into service flag bits using a table of (device bit,
        /// service bit) rows: each device bit present in the input ORs its service bit into the
        /// result. Several device bits share a service bit; for example, NOHEAD and NOCOVER both
        /// give FlagBit22, and RAMERROR, EEPROMERROR and PROGRAMERROR all give FlagBit1. Example:
        /// an input with NOPAPER and PAPERJAM set yields FlagBit4 | FlagBit3. Bits not in the table
        /// are ignored.
        /// </summary>
        public static uint TranslateStatusCode(uint nPrinterStatus)
        {
            uint nResult = 0;
            uint[,] statusMap = new uint[,]
            {
                { Custom.CuPrinterStatusMonitorService.GenericConst.NOPAPER, StatusBits.FlagBit4 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.NEARENDPAP, StatusBits.FlagBit17 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.TICKETOUT, StatusBits.FlagBit11 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.NOHEAD, StatusBits.FlagBit22 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.NOCOVER, StatusBits.FlagBit22 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.RAMERROR, StatusBits.FlagBit1 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.CUTERROR, StatusBits.FlagBit20 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.PAPERJAM, StatusBits.FlagBit3 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.OVERTEMP, StatusBits.FlagBit13 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.HLVOLT, StatusBits.FlagBit18 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.SPOOLING, StatusBits.FlagBit10 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.PAPERROLLING, StatusBits.FlagBit14 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.LFPRESSED, StatusBits.FlagBit5 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.FFPRESSED, StatusBits.FlagBit5 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.CMDERROR, StatusBits.FlagBit19 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.NOTCHERROR, StatusBits.FlagBit6 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.EEPROMERROR, StatusBits.FlagBit1 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.PROGRAMERROR, StatusBits.FlagBit1 },
                { Custom.CuPrinterStatusMonitorService.GenericConst.VIRTUALENDPAP, StatusBits.FlagBit24 }
            };

            // A zero input would also give zero through the loop, so this check only skips the
            // table scan.
            if (nPrinterStatus == 0)
                return 0;

            // Length of a two-dimensional array counts all elements, so dividing by the two
            // columns gives the row count: 38 / 2 = 19 rows here.
            for (int i = 0; i < statusMap.Length / 2; i++)
            {
                uint nDeviceBit = statusMap[i, 0];
                uint nServiceBit = statusMap[i, 1];
                if ((nPrinterStatus & nDeviceBit) != 0)
                    nResult |= nServiceBit;
            }

            return nResult;
        }

        /// <summary>
        /// Turns a polled status into the printer's spooler status. The two special values
        /// PRNSTATUS_OFFLINE and PRNSTATUS_COMMERR set LastStatus to -1 and produce at most one
        /// flag bit, controlled by a settings bit. Any other value is stored as LastStatus,
        /// translated, and then optionally rewritten as a paper jam (FlagBit3) according to two
        /// settings bits. The result is always written with SetPrinterStatus, even when it is zero,
        /// so that method's exceptions reach the caller.
        /// </summary>
        public static void ApplyPrinterStatus(ref PrinterInfo pInfo, long nStatus, uint nSettings)
        {
            uint nRemoveMask = 0;
            uint nNewStatus = 0;
            uint nPrinterStatus = 0;

            // The two special codes are tested against the full long value, before any narrowing
            // cast.
            if (nStatus == Custom.CuPrinterStatusMonitorService.GenericConst.PRNSTATUS_OFFLINE)
            {
                if ((nSettings & Custom.CuPrinterStatusMonitorService.GenericConst.SETTINGS_SET_IGN_OFFILINE) != 0)
                    nNewStatus |= StatusBits.FlagBit7;
                // Unless the settings bit is set, nNewStatus stays 0 in this branch, so the
                // printer's written status is cleared.
                pInfo.LastStatus = -1L;
            }
            else if (nStatus == Custom.CuPrinterStatusMonitorService.GenericConst.PRNSTATUS_COMMERR)
            {
                if ((nSettings & Custom.CuPrinterStatusMonitorService.GenericConst.SETTINGS_SET_IGN_NOTAVAILABLE) != 0)
                    nNewStatus |= StatusBits.FlagBit12;
                pInfo.LastStatus = -1L;
            }
            else
            {
                // The cast keeps only the low 32 bits of nStatus.
                nPrinterStatus = (uint)nStatus;
                pInfo.LastStatus = nPrinterStatus;
                nNewStatus = TranslateStatusCode(nPrinterStatus);

                // When head or cover is reported together with spooling, the service bits those
                // three conditions map to are removed and FlagBit3 is set instead. Example: NOHEAD
                // | SPOOLING translates to FlagBit22 | FlagBit10; the mask clears both, and the
                // result becomes FlagBit3 plus any other translated bits.
                if ((nSettings & Custom.CuPrinterStatusMonitorService.GenericConst.SETTINGS_SET_PJAM_HUPSPOOL) != 0)
                {
                    if (((nPrinterStatus & Custom.CuPrinterStatusMonitorService.GenericConst.NOHEAD) != 0 ||
                         (nPrinterStatus & Custom.CuPrinterStatusMonitorService.GenericConst.NOCOVER) != 0) &&
                        (nPrinterStatus & Custom.CuPrinterStatusMonitorService.GenericConst.SPOOLING) != 0)
                    {
                        // The mask is built by translating the same device bits, so it follows the
                        // table if their service bits change.
                        nRemoveMask = TranslateStatusCode(Custom.CuPrinterStatusMonitorService.GenericConst.NOHEAD |
                                                          Custom.CuPrinterStatusMonitorService.GenericConst.NOCOVER |
                                                          Custom.CuPrinterStatusMonitorService.GenericConst.SPOOLING);
                        nNewStatus &= ~nRemoveMask;
                        nNewStatus |= StatusBits.FlagBit3;
                    }
                }

                // Independent of the previous rule and applied after it: a notch error is reported
                // as FlagBit3 instead of its own FlagBit6.
                if ((nSettings & Custom.CuPrinterStatusMonitorService.GenericConst.SETTINGS_SET_PJAM_NOTCHERR) != 0)
                {
                    if ((nPrinterStatus & Custom.CuPrinterStatusMonitorService.GenericConst.NOTCHERROR) != 0)
                    {
                        nRemoveMask = TranslateStatusCode(Custom.CuPrinterStatusMonitorService.GenericConst.NOTCHERROR);
                        nNewStatus &= ~nRemoveMask;
                        nNewStatus |= StatusBits.FlagBit3;
                    }
                }
            }

            // The write happens in every branch and uses the printer name stored in pInfo.
            SetPrinterStatus(pInfo.PrinterName, nNewStatus);
        }

        #endregion
    }
}
