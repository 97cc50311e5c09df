using Custom.CuPrinterStatusMonitorService;
using Logging;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CuPrinterStatusMonitorService
{
    /// <summary>
    /// This is a helper class for OS compatibility, finding the OS version and architecture
    /// </summary>
    public class OSManager
    {
        /// <summary>
        /// Holds the detected OS details. A new instance starts as NA, 32-bit, with the common
        /// not-available description, and keeps those defaults where detection does not set them.
        /// </summary>
        public class OSType
        {
            public OS OperatingSystem { get; set; }
            public string OperatingSystemDescription { get; set; }
            public bool Is64Bit { get; set; }

            public OSType()
            {
                OperatingSystem = OS.NA;
                OperatingSystemDescription = ServiceException.ServiceError.COMMON_NA.ToDescription();
                Is64Bit = false;
            }
        }

        /// <summary>
        /// The numeric values are not in version order, so compare against the members themselves
        /// rather than their numbers.
        /// </summary>
        public enum OS
        {
            //Default
            [Description("Not Available")]
            NA = 0,

            [Description("Windows NT")]
            WINDOWS_NT = 1,

            [Description("Windows 2000")]
            WINDOWS_2000 = 2,

            [Description("Windows XP")]
            WINDOWS_XP = 3,

            [Description("Windows Server 2003")]
            WINDOWS_2003 = 4,

            [Description("Windows Vista")]
            WINDOWS_VISTA = 5,

            [Description("Windows 7")]
            WINDOWS_7 = 6,

            [Description("Windows 8/8.1")]
            WINDOWS_8 = 7,

            [Description("Windows 10")]
            WINDOWS_10 = 8,

            [Description("Other Windows")]
            WINDOWS_OTHER = 99
        }

        //Registry location holding the operating system version
        private const string VersionRegistryKey = "VERSION_REGISTRY_KEY";
        /// <summary>
        /// The value names are read under VersionRegistryKey, and each must hold an integer.
        /// </summary>
        private const string MajorVersionValueName = "MAJOR_VERSION_VALUE_NAME";
        private const string MinorVersionValueName = "MINOR_VERSION_VALUE_NAME";

        //Module and procedure used to detect a 32Bit process on a 64Bit system
        private const string WowModuleName = "WOW_MODULE_NAME";
        private const string WowProcedureName = "WOW_PROCEDURE_NAME";

        private static OSType _osType;

        /// <summary>
        /// Check whether OS is supported and managed by this tool
        /// </summary>
        /// <param name="osSupported"></param>
        /// <returns></returns>
        public static bool IsThisOSSupported(OS[] osSupported)
        {
            bool isOsSupported = false;

            //Setup the operation system details
            GetSystemVersion();

            foreach (var os in osSupported)
            {
                // This relies on GetSystemVersion having set the cache just above. An empty list
                // always gives false.
                if (OSManager._osType.OperatingSystem == os)
                {
                    isOsSupported = true;
                    break;
                }
            }

            return isOsSupported;
        }

        /// <summary>
        /// Get the operation system version
        /// </summary>
        /// <returns></returns>
        public static OSManager.OSType GetSystemVersion()
        {
            //Return existing value if exists
            if (OSManager._osType != null)
            {
                return OSManager._osType;
            }
            else
            {
                // The instance is cached before it is filled in, so every later call returns this
                // same object without probing again. A call that fails partway still leaves it
                // cached.
                OSManager._osType = new OSType();
            }

            //Setup the Extra OS details
            Win32.OSVersionInfo osVer = new Win32.OSVersionInfo();
            // The size field must be set before the call, so the structure's size is taken from
            // its marshalled layout.
            osVer.dwOSVersionInfoSize = Marshal.SizeOf(osVer);
            Win32.GetVersionEx(osVer);

            //Log major and minor version
            StatusLogger.WriteEntry(
                StatusLogger.GetCallerName(),
                StatusLogger.ModeRun,
                $"Operating system major version: {osVer.dwMajorVersion}");
            StatusLogger.WriteEntry(
                StatusLogger.GetCallerName(),
                StatusLogger.ModeRun,
                $"Operating system minor version: {osVer.dwMinorVersion}");

            //Determine operating system architecture
            //Check platform id
            if (osVer.dwPlatformId == Win32.VER_PLATFORM_WIN32_NT)
            {
                //Check operating sytem major version
                if (osVer.dwMajorVersion <= 4)
                {
                    //OS: Windows Windows NT 4.0
                    OSManager._osType.OperatingSystem = OS.WINDOWS_NT;
                }
                else
                {
                    // Major versions 7 to 9 and above 10 have no branch and fall to WINDOWS_OTHER.
                    if (osVer.dwMajorVersion == 5)
                    {
                        // Minor versions 5.0 to 5.2 are mapped, and anything else under major
                        // version 5 becomes WINDOWS_OTHER.
                        if (osVer.dwMinorVersion == 0)
                        {
                            //OS: Windows 2000
                            OSManager._osType.OperatingSystem = OS.WINDOWS_2000;
                        }
                        else if (osVer.dwMinorVersion == 1)
                        {
                            //OS: Windows XP
                            OSManager._osType.OperatingSystem = OS.WINDOWS_XP;
                        }
                        else if (osVer.dwMinorVersion == 2)
                        {
                            //OS: Windows 2003
                            OSManager._osType.OperatingSystem = OS.WINDOWS_2003;
                        }
                        else
                        {
                            //OS: Unavailable
                            OSManager._osType.OperatingSystem = OS.WINDOWS_OTHER;
                        }
                    }
                    else if (osVer.dwMajorVersion == 6)
                    {
                        // Minor versions 6.0 to 6.3 are mapped, and anything else under major
                        // version 6 becomes WINDOWS_OTHER.
                        if (osVer.dwMinorVersion == 0)
                        {
                            //OS: Windows Vista
                            OSManager._osType.OperatingSystem = OS.WINDOWS_VISTA;
                        }
                        else if (osVer.dwMinorVersion == 1)
                        {
                            //OS: Windows 7
                            OSManager._osType.OperatingSystem = OS.WINDOWS_7;
                        }
                        else if (osVer.dwMinorVersion == 2 || osVer.dwMinorVersion == 3)
                        {
                            //OS: Windows 8/8.1
                            OSManager._osType.OperatingSystem = OS.WINDOWS_8;

                            //Check the registry for a newer version
                            int majorVersion = 0;
                            int minorVersion = 0;
                            // GetVersionEx can report 6.2 or 6.3 on newer releases, so the
                            // registry major version decides. Only a value of 10 upgrades the
                            // result, and a failed read keeps WINDOWS_8.
                            if (GetVersionFromRegistry(ref majorVersion, ref minorVersion) && majorVersion == 10)
                            {
                                //OS: Windows 10
                                OSManager._osType.OperatingSystem = OS.WINDOWS_10;
                            }
                        }
                        else
                        {
                            //OS: Unavailable
                            OSManager._osType.OperatingSystem = OS.WINDOWS_OTHER;
                        }
                    }
                    else if (osVer.dwMajorVersion == 10)
                    {
                        // Only 10.0 maps to Windows 10, and any other minor version falls to
                        // WINDOWS_OTHER.
                        if (osVer.dwMinorVersion == 0)
                        {
                            //OS: Windows 10
                            OSManager._osType.OperatingSystem = OS.WINDOWS_10;
                        }
                        else
                        {
                            //OS: Unavailable
                            OSManager._osType.OperatingSystem = OS.WINDOWS_OTHER;
                        }
                    }
                    else
                    {
                        //OS: Unavailable
                        OSManager._osType.OperatingSystem = OS.WINDOWS_OTHER;
                    }
                }
            }

            //Determine if 64Bit or 32Bit
            if (IntPtr.Size == 8)
            {
                // A 64-bit process can only run on a 64-bit system, so no further check is needed.
                OSManager._osType.Is64Bit = true;
            }
            else
            {
                //32Bit process, check whether it runs on a 64Bit system
                bool isWow64Available = false;
                IntPtr moduleHandle = Win32.GetModuleHandle(WowModuleName);
                if (moduleHandle != IntPtr.Zero)
                {
                    // The procedure is looked up before IsWow64Process is called, so the call is
                    // only made where the module exports it.
                    isWow64Available = Win32.GetProcAddress(moduleHandle, WowProcedureName) != IntPtr.Zero;
                }

                bool isWow64;
                // Is64Bit is true only when the IsWow64Process probe exists, the call succeeds and
                // it reports WOW64. A missing probe or a failed call leaves a 32-bit process
                // reported as 32-bit.
                OSManager._osType.Is64Bit = isWow64Available && Win32.IsWow64Process(Win32.GetCurrentProcess(), out isWow64) ? isWow64 : false;
            }

            //Set the OS Description
            OSManager._osType.OperatingSystemDescription = OSManager._osType.OperatingSystem.ToDescription();

            //Return OS Type
            return OSManager._osType;
        }

        /// <summary>
        /// Read the operating system major and minor version from the registry
        /// </summary>
        /// <param name="majorVersion"></param>
        /// <param name="minorVersion"></param>
        /// <returns></returns>
        private static bool GetVersionFromRegistry(ref int majorVersion, ref int minorVersion)
        {
            // The -1 default is returned when the value is absent, and it marks a failed read. The
            // cast assumes the stored value is a DWORD, so a value of another type throws instead
            // of returning false.
            majorVersion = (int)Registry.GetValue(VersionRegistryKey, MajorVersionValueName, -1);
            minorVersion = (int)Registry.GetValue(VersionRegistryKey, MinorVersionValueName, -1);

            // Both parts must be read for the result to count, and either part missing makes the
            // method return false.
            if (majorVersion == -1 || minorVersion == -1)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Class Constructor
        /// </summary>
        public OSManager()
        {
        }
    }
}
