/*
 * Loads a native printer-status library at run time and calls into it through delegates built from
 * its export addresses. Init picks the library by process bitness, loads it, resolves three
 * exports and sets the library's log level. GetStatusCommon then hands a printer name to the
 * status export, retries on busy results and maps the outcome to a GetStatus error.
 * ReleasePointers calls the library's unload export and frees the module. All state lives in
 * static fields, so loaded-or-not is shared by every caller, and Init must succeed before
 * GetStatusCommon can return anything but ERR_LOAD_DLL.
 */
namespace CuPrinterStatusMonitorService
{
    using Custom.CuPrinterStatusMonitorService;
    using Logging;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Security;
    using System.Text;
    using System.Threading;

    public partial class CuCustomWndAPI
    {
        /// <summary>
        /// Chosen once in Init from the bitness of this process and then passed to LoadLibrary;
        /// the x64 and x86 names are never assigned in the code shown.
        /// </summary>
        private static string g_dllName;
        private static string sDllName_x64;
        private static string sDllName_x86;
        /// <summary>
        /// Module handle from LoadLibrary; zero means not loaded, and each public method tests it
        /// to decide whether the library is usable.
        /// </summary>
        private static IntPtr hDll;
        /// <summary>
        /// Export addresses resolved in Init and turned into delegates only at call time;
        /// ReleasePointers leaves them set, but the next Init overwrites them.
        /// </summary>
        private static IntPtr hSetLogVerbosity;
        private static IntPtr hCuCustomWnd_API_GetStatusEx;
        private static IntPtr hCuCustomWnd_API_UnLoadLibrary;

        /// <summary>
        /// Matches the library's unload export, which takes and returns nothing; ReleasePointers
        /// calls it before FreeLibrary.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ReleaseDelegate();

        /// <summary>
        /// Sets the library's log verbosity; the pointer is the log callback, zero for none.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void InitDelegate(byte logVerbosity, IntPtr logTarget);

        /// <summary>
        /// Takes the printer name as a null-terminated UTF-16 string; 0 means success.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate uint GetStatusDelegate(IntPtr printerName, ref uint status, IntPtr reserved);

        /// <summary>
        /// CharSet.Unicode makes a wide string passed by native code arrive as a .NET string; Init
        /// passes zero where such a callback would go.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public delegate void LogTarget(string message);

        /// <summary>
        /// SetLastError lets a failed load be read back with Marshal.GetLastWin32Error; the
        /// returned handle is zero on failure.
        /// </summary>
        [DllImport("kernel32.dll", CharSet=CharSet.Auto, SetLastError=true)]
        private static extern IntPtr LoadLibrary(string dllToLoad);

        /// <summary>
        /// No CharSet is given, so the export name is marshaled as ANSI, the only form
        /// GetProcAddress accepts; it returns zero for a name the module does not export.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string procedureName);

        /// <summary>
        /// Drops one reference to the module; Windows unmaps it once the count reaches zero.
        /// </summary>
        [DllImport("kernel32", CharSet=CharSet.Ansi, ExactSpelling=true, SetLastError=true)]
        private static extern bool FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Calls the library's own unload export first so it can tear down while its code is still
        /// mapped, then frees the module and zeroes hDll so IsAlreadyInit reports false and a later
        /// Init loads it again; does nothing when no library is loaded.
        /// </summary>
        public static void ReleasePointers()
        {
            if (hDll != IntPtr.Zero)
            {
                if (hCuCustomWnd_API_UnLoadLibrary != IntPtr.Zero)
                {
                    ReleaseDelegate unload = (ReleaseDelegate)Marshal.GetDelegateForFunctionPointer(hCuCustomWnd_API_UnLoadLibrary, typeof(ReleaseDelegate));
                    unload();
                }
                FreeLibrary(hDll);
                hDll = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Walks the modules of this process and calls FreeLibrary on each whose name equals
        /// moduleName exactly, case included; hDll and the export fields are left as they are.
        /// </summary>
        public static void UnloadModule(string moduleName)
        {
            foreach (ProcessModule module in Process.GetCurrentProcess().Modules)
            {
                if (module.ModuleName == moduleName)
                {
                    FreeLibrary(module.BaseAddress);
                }
            }
        }

        public static bool IsAlreadyInit()
        {
            return (hDll != IntPtr.Zero);
        }

        /// <summary>
        /// Returns at once if the library is already loaded, so repeat calls keep the first load
        /// and its log level.
        /// </summary>
        public static void Init(byte bLogVerbosity)
        {
            if (hDll != IntPtr.Zero)
            {
                return;
            }
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "CuCustomWndAPI.Init()");
            // The 64-bit name is used only when both the OS and this process are 64-bit; a 32-bit
            // process on 64-bit Windows gets the x86 library, since it cannot load 64-bit code.
            if (OSManager.GetSystemVersion().Is64Bit && Environment.Is64BitProcess)
            {
                g_dllName = sDllName_x64;
            }
            else
            {
                g_dllName = sDllName_x86;
            }
            if (hDll == IntPtr.Zero)
            {
                hDll = LoadLibrary(g_dllName);
            }
            // On load failure hDll stays zero, so GetStatusCommon later answers ERR_LOAD_DLL
            // without touching the export pointers.
            if (hDll == IntPtr.Zero)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format("LoadLibrary({0}) Failed!", g_dllName));
                return;
            }
            // Export names must match the library's exactly; the unload pointer is looked up under
            // the Ex name.
            hSetLogVerbosity = GetProcAddress(hDll, "CuCustomWnd_API_SetLogVerbosity");
            hCuCustomWnd_API_GetStatusEx = GetProcAddress(hDll, "CuCustomWnd_API_GetStatusEx");
            hCuCustomWnd_API_UnLoadLibrary = GetProcAddress(hDll, "CuCustomWnd_API_UnLoadLibraryEx");
            InitDelegate setLogVerbosity = (InitDelegate)Marshal.GetDelegateForFunctionPointer(hSetLogVerbosity, typeof(InitDelegate));
            // Zero is passed as the log target, so no managed callback is handed to the library.
            setLogVerbosity(bLogVerbosity, IntPtr.Zero);
        }

        /// <summary>
        /// Returns ERR_LOAD_DLL before Init has loaded the library, ERR_NO when the status export
        /// returns 0 (dwStatus then holds what it wrote), ERR_COMMUNICATION for any other final
        /// code, and ERR_GENERIC when anything throws; the printer's job count is only logged.
        /// </summary>
        public static GetStatus.Errors GetStatusCommon(ref PrinterInfo pinfo, ref uint dwStatus, uint dwSettings)
        {
            if (hDll == IntPtr.Zero)
            {
                return GetStatus.Errors.ERR_LOAD_DLL;
            }
            uint result = 0;
            int jobCount = PrinterDiscovery.GetPrinterJobCount(pinfo.PrinterName);
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, jobCount.ToString());
            try
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Calling CuCustomWnd_API_GetStatusEx " + pinfo.PrinterName);
                GetStatusDelegate getStatusEx = (GetStatusDelegate)Marshal.GetDelegateForFunctionPointer(hCuCustomWnd_API_GetStatusEx, typeof(GetStatusDelegate));
                // Builds a null-terminated UTF-16 string by hand: the name's Unicode bytes plus
                // two zero bytes, so "P1" becomes 4 + 2 = 6 bytes.
                List<byte> nameBuffer = new List<byte>();
                byte[] nameBytes = Encoding.Unicode.GetBytes(pinfo.PrinterName);
                nameBuffer.AddRange(nameBytes);
                nameBuffer.Add(0);
                nameBuffer.Add(0);
                // Pinning stops the garbage collector from moving the array while native code
                // reads it through pName; both the normal path and the inner catch free the
                // handle.
                GCHandle handle = GCHandle.Alloc(nameBuffer.ToArray(), GCHandleType.Pinned);
                IntPtr pName = handle.AddrOfPinnedObject();
                // Up to five attempts, retrying only on the busy, port-busy and closed-channel
                // codes after a 500 ms pause; for example 0x12 then 0 gives one pause and ERR_NO,
                // while 15 (printer not found) stops at once with ERR_COMMUNICATION.
                for (int i = 0; i < 5; i++)
                {
                    try
                    {
                        result = getStatusEx(pName, ref dwStatus, IntPtr.Zero);
                        if (result == 0)
                        {
                            break;
                        }
                        CuCustomWndAPIWrapError cError = (CuCustomWndAPIWrapError) result;
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format("Error n. {0} {1} ({2})", result, cError, cError.ToDescription()));
                        // Any other error is final, so the loop stops without waiting.
                        if (cError != CuCustomWndAPIWrapError.RESULT_COMMUNICATIONBUSY
                            && cError != CuCustomWndAPIWrapError.RESULT_COMMUNICATIONPORTBUSY
                            && cError != CuCustomWndAPIWrapError.RESULT_FUNCCHANNELCLOSED)
                        {
                            break;
                        }
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, "Communication error; Trying CuCustomWnd_API_GetStatusEx again");
                        // A pause also follows a fifth busy result, so five busy replies take
                        // about 2.5 s before the method returns.
                        Thread.Sleep(500);
                    }
                    catch (Exception ex)
                    {
                        // Frees the pin before rethrowing; the outer catch then logs the exception
                        // and returns ERR_GENERIC, so the exception does not reach the caller.
                        handle.Free();
                        StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "CuCustomWnd_API_GetStatusEx Error: " + ex.Message);
                        throw;
                    }
                }
                // When all 5 attempts come back busy, result keeps the last error code, so the answer
                // is ERR_COMMUNICATION.
                handle.Free();
                if (result == 0)
                {
                    return GetStatus.Errors.ERR_NO;
                }
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format("CuCustomWnd_API_GetStatusEx returned ({0})", result));
                return GetStatus.Errors.ERR_COMMUNICATION;
            }
            catch (Exception exception)
            {
                StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, "GetStatus.GetStatusCommon Error: " + exception);
                return GetStatus.Errors.ERR_GENERIC;
            }
        }

        /// <summary>
        /// Starts every handle at zero, so IsAlreadyInit is false and GetStatusCommon returns
        /// ERR_LOAD_DLL until Init succeeds.
        /// </summary>
        static CuCustomWndAPI()
        {
            hDll = IntPtr.Zero;
            hSetLogVerbosity = IntPtr.Zero;
            hCuCustomWnd_API_GetStatusEx = IntPtr.Zero;
            hCuCustomWnd_API_UnLoadLibrary = IntPtr.Zero;
        }

        public enum OpenDeviceMode : byte
        {
            TXRX = 1,
            STS = 2,
            /// <summary>
            /// 3 is the bitwise OR of TXRX (1) and STS (2).
            /// </summary>
            TXRX_STS = 3
        }

        /// <summary>
        /// Codes returned by the library's status export; GetStatusCommon casts the raw uint to
        /// this type to log a name and description and to pick the retryable codes.
        /// </summary>
        public enum CuCustomWndAPIWrapError : uint
        {
            [Description("No error")]
            RESULT_OK = 0,
            [Description("Open port or device Error")]
            RESULT_OPENDEVICEERROR = 1,
            [Description("Function not supported by this device")]
            RESULT_UNSUPPORTEDFUNCTION = 2,
            [Description("Parameter value not valid")]
            RESULT_INVALIDPARAMETER = 3,
            [Description("Buffer small")]
            RESULT_SMALLBUFFER = 4,
            [Description("A parameter is NULL")]
            RESULT_NULLPOINTER = 5,
            [Description("Low Level library not initialized")]
            RESULT_NOTINIZIALIZED = 6,
            [Description("Device ID not valid or unknown")]
            RESULT_INVALIDDEVICEID = 7,
            [Description("Read data error")]
            RESULT_READERROR = 8,
            [Description("Write data error")]
            RESULT_WRITEERROR = 9,
            [Description("Device unknown or unsupported")]
            RESULT_UNSUPPORTEDDEVICE = 10,
            [Description("Communication error")]
            RESULT_COMMUNICATIONERROR = 11,
            [Description("Barcode type unknown or unsupported")]
            RESULT_BARCODEUNSUPPORTEDERROR = 12,
            [Description("Barcode width wrong or bigger than print width")]
            RESULT_BARCODEWIDTHERROR = 13,
            [Description("Device already open")]
            RESULT_DEVICEALREADYOPENERROR = 14,
            [Description("Printer not found")]
            RESULT_PRINTERNOTEXISTERROR = 15,
            [Description("Printer unknow")]
            RESULT_UNKNOWPRINTERERROR = 16,
            /// <summary>
            /// Values 0 through 0x17 (23) run without gaps, with hex and decimal mixed: 0x11 is 17
            /// and 20 is 0x14.
            /// </summary>
            [Description("File not found or open error")]
            RESULT_OPENFILEERROR = 0x11,
            [Description("The communication with the device is busy")]
            RESULT_COMMUNICATIONBUSY = 0x12,
            [Description("The codepage selected is unsupported")]
            RESULT_CODEPAGEUNSUPPORTED = 0x13,
            [Description("The communication port selected is busy so it's used by another software")]
            RESULT_COMMUNICATIONPORTBUSY = 20,
            [Description("This function needs to use a communication channel currently closed")]
            RESULT_FUNCCHANNELCLOSED = 0x15,
            [Description("The counter request is unsupported")]
            RESULT_COUNTERUNSUPPORTED = 0x16,
            [Description("Operation not supported by this device or by this driver")]
            RESULT_UNSUPPORTEDOPERATION = 0x17,
            /// <summary>
            /// Codes from 0xffff01 upward form a separate range for library load and version
            /// problems.
            /// </summary>
            [Description("The library has already been initialized. Please deinitialize and reinitialize library")]
            ERR_LIBRARY_ALREADY_INITIALIZED = 0xffff01,
            [Description("Library function not found. There is a misalignment between libraries. Please update your libraries")]
            ERR_LIBRARY_MISALIGNMENT = 0xffff02,
            [Description("Library not loaded")]
            ERR_LIBRARY_NOT_LOADED = 0xffff03,
            [Description("Missing \"Visual C++ Redistributable Package for Visual Studio 2015\"!")]
            ERR_MISSING_CPP_REDISTRIBUABLE_PACKAGE = 0xffff04,
            [Description("The library returns a unsupported error value. Please update your libraries")]
            ERR_LIBRARY_UNSUPPORTED_RETURN = 0xffff05,
            [Description("The hight and low level libraries are incompatible. Please update your libraries")]
            ERR_LIBRARY_INCOMPATIBLE_DLL = 0xffff06,
            [Description("Hight Level library not initialized")]
            ERR_LIBRARY_NOTINIZIALIZED = 0xffff07,
            /// <summary>
            /// uint.MaxValue is 0xFFFFFFFF.
            /// </summary>
            [Description("Unknow Error")]
            RESULT_UNKNOWERROR = uint.MaxValue
        }
    }
}
