/*
 * Reads a printer's status word and maps the native result codes to GetStatus.Errors for three
 * kinds of connection. USB goes through a library loaded at run time. Its module handle and three
 * entry-point pointers live in static fields, so they are shared by every USB call until bInit or
 * the settings flag frees the module. Ethernet loads a second library on every call, then opens,
 * queries and closes the printer and frees the library again. Serial uses two statically imported
 * cesmlm.dll functions, with the port number taken from PortData. Each path logs failures and
 * turns any exception it catches into ERR_GENERIC.
 */
using DeepSeaObfuscator;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Custom.CuPrinterStatusMonitorService;
using Logging;

namespace CuPrinterStatusMonitorService {

	public partial class ServiceTypes {

		/// <summary>
		/// Library name passed to LoadLibrary by GetStatusUSB; set once in the static constructor.
		/// </summary>
		private static string strModuleName;

		/// <summary>
		/// Library name that GetStatusETH loads and frees on every call.
		/// </summary>
		private static string strEthModuleName;

		/// <summary>
		/// Cached USB module handle; zero means the next GetStatusUSB call loads the library and
		/// resolves the entry points again.
		/// </summary>
		private static IntPtr hModule;

		/// <summary>
		/// Entry-point pointers resolved from hModule. They are overwritten on every reload before
		/// use, so old values left after ReleasePointers are never called.
		/// </summary>
		private static IntPtr jobStatusProc;

		private static IntPtr portStatusProc;

		private static IntPtr deviceStatusProc;

		/// <summary>
		/// The delegate signatures must match the native cdecl, ANSI entry points. Every native
		/// call here returns 0 for success, and the code reads any nonzero value as a failure code.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint UsbJobStatusDelegate (out uint outPortStatus);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint UsbPortStatusDelegate (string printerName, out int printerNumber);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint UsbDeviceStatusDelegate (int printerNumber, out uint outStatus, out uint outPortStatus);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint EthPrinterOpenDelegate (out IntPtr printerHandle, string target, string options, uint connectTimeout, uint readTimeout, out uint outPortStatus);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint EthStatusDelegate (IntPtr printerHandle, out uint outStatus, out uint outPortStatus);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
		public delegate uint EthCloseDelegate (IntPtr printerHandle, out uint outPortStatus);

		/// <summary>
		/// Bound by the runtime on first call, so a missing cesmlm.dll surfaces as an exception
		/// that GetStatusCOM's catch turns into ERR_GENERIC.
		/// </summary>
		[DllImport("cesmlm.dll", EntryPoint = "CePrnGetStsCom", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern uint CePrnGetStsCom (int iPrinterNr, out uint outStatus, out uint outPortStatus);
		
		[DllImport("cesmlm.dll", EntryPoint = "CePrnStsComInPrnJobAut", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		private static extern uint CePrnStsComInPrnJobAut (int iPrinterNr, out uint outPortStatus);

		/// <summary>
		/// Each successful LoadLibrary adds one reference to the module, and each FreeLibrary
		/// removes one; the module unloads only when the count reaches zero.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		private static extern IntPtr LoadLibrary (string lpFileName);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress (IntPtr hModule, string procedureName);

		[DllImport("kernel32", SetLastError = true)]
		private static extern bool FreeLibrary (IntPtr hModule);

		/// <summary>
		/// Runs once, before the type is first used, so the names and zeroed handles are in place
		/// before any status call.
		/// </summary>
		static ServiceTypes ()
		{
			ObfuscationAttribute.ConfigurationHelper.RegisterResourceResolver();
			strModuleName = ObfuscationAttribute.FeatureSet.DecodeString(6, typeof(RegistryKeys), 1311898546);
			strEthModuleName = ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 4, '¾', 1760444492);
			hModule = IntPtr.Zero;
			jobStatusProc = IntPtr.Zero;
			portStatusProc = IntPtr.Zero;
			deviceStatusProc = IntPtr.Zero;
		}

		/// <summary>
		/// Frees the cached USB module and zeroes the handle so the next GetStatusUSB call reloads
		/// it; does nothing if no module is held.
		/// </summary>
		public static void ReleasePointers ()
		{
			if (hModule != IntPtr.Zero)
			{
				FreeLibrary(hModule);
				hModule = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Walks the current process's modules and calls FreeLibrary once on the base address of
		/// each module whose name matches exactly (case-sensitive). Each call drops one reference,
		/// so the module can stay loaded; no match does nothing.
		/// </summary>
		public static void UnloadModule (string moduleName)
		{
			foreach (ProcessModule processModule in Process.GetCurrentProcess().Modules)
			{
				if (processModule.ModuleName == moduleName)
				{
					FreeLibrary(processModule.BaseAddress);
				}
			}
		}

		/// <summary>
		/// Resolves the printer name to a printer number through the port-status entry point, then
		/// reads dwStatus for that number through the device-status entry point. Both use the
		/// cached module, which is loaded lazily and reloaded when bInit is true.
		/// </summary>
		public static GetStatus.Errors GetStatusUSB (ref PrinterInfo pinfo, ref uint dwStatus, uint dwSettings, bool bInit)
		{
			uint result = 0u;
			uint outPortStatus = 0u;
			int printerNumber = 0;
			// Called before the try, so an exception here reaches the caller instead of becoming
			// ERR_GENERIC.
			int jobCount = PrinterDiscovery.GetPrinterJobCount(pinfo.PrinterName);
			StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(0, 1783888380, 3), jobCount));
			try
			{
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 6, '/', 1760445374), pinfo.PrinterName, ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 5, 'a', 1760445359)));
				// Forces a fresh load: the handle is zeroed even when nothing was held, so the
				// block below always runs.
				if (bInit)
				{
					if (hModule != IntPtr.Zero)
					{
						FreeLibrary(hModule);
					}
					hModule = IntPtr.Zero;
				}
				// The job-status entry point runs only right after a fresh load. Its result
				// is overwritten by the port-status call below, so it never decides the returned
				// code.
				if (hModule == IntPtr.Zero)
				{
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, ObfuscationAttribute.FeatureSet.DecodeString(7, typeof(DeepSeaObfuscator.ObfuscateAssemblyAttribute), 1311897841));
					hModule = LoadLibrary(strModuleName);
					// The handle stays zero on failure, so the next call tries the load again.
					if (hModule == IntPtr.Zero)
					{
						StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Concat(ObfuscationAttribute.FeatureSet.DecodeString(0, typeof(Win32.PRINTER_ATTRIBUTES), 1311897821), strModuleName));
						return GetStatus.Errors.ERR_LOAD_DLL;
					}
					// These pointers are not checked; a zero pointer makes
					// GetDelegateForFunctionPointer throw, and the outer catch returns
					// ERR_GENERIC.
					jobStatusProc = GetProcAddress(hModule, ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 2, '¢', 2035313897));
					portStatusProc = GetProcAddress(hModule, ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, '¾', 2035313834));
					deviceStatusProc = GetProcAddress(hModule, ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 6, '¾', 2035313744));
					UsbJobStatusDelegate jobStatus = (UsbJobStatusDelegate)Marshal.GetDelegateForFunctionPointer(jobStatusProc, typeof(UsbJobStatusDelegate));
					result = jobStatus.Invoke(out outPortStatus);
				}
				UsbPortStatusDelegate portStatus = (UsbPortStatusDelegate)Marshal.GetDelegateForFunctionPointer(portStatusProc, typeof(UsbPortStatusDelegate));
				UsbDeviceStatusDelegate deviceStatus = (UsbDeviceStatusDelegate)Marshal.GetDelegateForFunctionPointer(deviceStatusProc, typeof(UsbDeviceStatusDelegate));
				try
				{
					// On success printerNumber identifies the printer for the device-status call
					// below.
					result = portStatus.Invoke(pinfo.PrinterName, out printerNumber);
				}
				catch (Exception e)
				{
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, string.Concat(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 6, '\u000F', 1760445313), e.Message));
					// Rethrowing sends the exception to the outer catch, so it is logged twice and
					// the call returns ERR_GENERIC.
					throw;
				}
				if (result != 0u)
				{
					// When the SETTINGS_COM_KEEP_OPEN_CESMLM bit is set, the module is freed on
					// this failure path, as it is after the device-status call.
					if ((dwSettings & GenericConst.SETTINGS_COM_KEEP_OPEN_CESMLM) != 0u)
					{
						ReleasePointers();
					}
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, string.Format(ObfuscationAttribute.AssemblyHelper.DecodeString(8, 1783888345, 6), result));
					return GetStatus.Errors.ERR_COMMUNICATION;
				}
				// dwStatus is written by the native call whatever result turns out to be, so callers
				// can see a value even when ERR_COMMUNICATION is returned.
				result = deviceStatus.Invoke(printerNumber, out dwStatus, out outPortStatus);
				// The release happens before the result is checked, so with the bit set the module
				// is freed on success and failure alike.
				if ((dwSettings & GenericConst.SETTINGS_COM_KEEP_OPEN_CESMLM) != 0u)
				{
					ReleasePointers();
				}
				if (result == 0u)
				{
					return GetStatus.Errors.ERR_NO;
				}
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.AssemblyHelper.DecodeString(21, 1783888292, 2), result, outPortStatus));
				return GetStatus.Errors.ERR_COMMUNICATION;
			}
			catch (Exception ex)
			{
				// The cached handle is left as it was, so a later call reuses whatever module is
				// still loaded.
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(23, 1783888221, 3), ex));
				return GetStatus.Errors.ERR_GENERIC;
			}
		}

		/// <summary>
		/// Opens the printer by name through the Ethernet library, reads dwStatus, closes it and
		/// frees the library. The return code comes from the first failing step, or from close when
		/// open and status succeed.
		/// </summary>
		public static GetStatus.Errors GetStatusETH (ref PrinterInfo pinfo, ref uint dwStatus, uint dwSettings)
		{
			uint result = 0u;
			uint outPortStatus = 0u;
			IntPtr printerHandle = IntPtr.Zero;
			int jobCount = PrinterDiscovery.GetPrinterJobCount(pinfo.PrinterName);
			StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(23, 1783888380, 3), jobCount));
			try
			{
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 7, 'T', 1760445375), pinfo.PrinterName, ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 1, '\u0090', 1760445355)));
				// The handle is local, so the library is loaded and freed within each call, unlike
				// the cached USB module.
				IntPtr hEthModule = LoadLibrary(strEthModuleName);
				if (hEthModule == IntPtr.Zero)
				{
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Concat(ObfuscationAttribute.FeatureSet.DecodeString(3, typeof(CuCustomWndAPI.LogTarget), 1311897822), strEthModuleName));
					return GetStatus.Errors.ERR_LOAD_DLL;
				}
				// Unchecked pointers behave as on the USB path: a zero one throws and ends as
				// ERR_GENERIC.
				IntPtr openProc = GetProcAddress(hEthModule, ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 3, 'ø', 2035313780));
				IntPtr statusProc = GetProcAddress(hEthModule, ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 8, '\u0095', 1760445415));
				IntPtr closeProc = GetProcAddress(hEthModule, ObfuscationAttribute.AssemblyHelper.DecodeString(0, 1783888192, 2));
				EthPrinterOpenDelegate printerOpen = (EthPrinterOpenDelegate)Marshal.GetDelegateForFunctionPointer(openProc, typeof(EthPrinterOpenDelegate));
				EthStatusDelegate printerStatus = (EthStatusDelegate)Marshal.GetDelegateForFunctionPointer(statusProc, typeof(EthStatusDelegate));
				EthCloseDelegate printerClose = (EthCloseDelegate)Marshal.GetDelegateForFunctionPointer(closeProc, typeof(EthCloseDelegate));
				// The printer name is the target, options are null, and both timeouts are 1000.
				result = printerOpen.Invoke(out printerHandle, pinfo.PrinterName, null, 1000u, 1000u, out outPortStatus);
				// The open failed, so there is no handle to close; only the module is freed.
				if (result != 0u)
				{
					FreeLibrary(hEthModule);
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 1, '¸', 2035313766), pinfo.PrinterName, outPortStatus));
					return GetStatus.Errors.ERR_COMMUNICATION;
				}
				// Status is read only after a successful open, and the opened handle is closed
				// whether status succeeded or not. Each early return frees the module it loaded.
				result = printerStatus.Invoke(printerHandle, out dwStatus, out outPortStatus);
				if (result != 0u)
				{
					// The close result and its port status are discarded; the log reports the port
					// status from the failed status call.
					printerClose.Invoke(printerHandle, out uint closePortStatus);
					FreeLibrary(hEthModule);
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 7, '\u009E', 1760445401), pinfo.PrinterName, outPortStatus));
					return GetStatus.Errors.ERR_COMMUNICATION;
				}
				// Open and status succeeded, so the close result alone decides between ERR_NO and
				// ERR_COMMUNICATION.
				result = printerClose.Invoke(printerHandle, out outPortStatus);
				FreeLibrary(hEthModule);
				if (result == 0u)
				{
					return GetStatus.Errors.ERR_NO;
				}
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.FeatureSet.DecodeString(1, typeof(Win32.PurgeComValues), 1311897621), pinfo.PrinterName, outPortStatus));
				return GetStatus.Errors.ERR_COMMUNICATION;
			}
			catch (Exception ex)
			{
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(20, 1783888214, 8), ex));
				return GetStatus.Errors.ERR_GENERIC;
			}
		}

		/// <summary>
		/// Queries a serial-connected printer through cesmlm.dll. Native code 50 maps to
		/// ERR_UPDATE_DRIVER, 9 from the normal query triggers the in-job query, and other nonzero
		/// codes map to ERR_COMMUNICATION.
		/// </summary>
		public static GetStatus.Errors GetStatusCOM (ref PrinterInfo pinfo, ref uint dwStatus, uint dwSettings)
		{
			uint result = 0u;
			uint outPortStatus = 0u;
			// The first regex match in PortData is parsed as the port number. This runs outside
			// the try, so when nothing matches, int.Parse of the empty Value throws to the caller.
			int portNumber = int.Parse(Regex.Match(pinfo.PortData, ObfuscationAttribute.ConfigurationHelper.DecodeString2(null, 8, '¾', 2035313696)).Value);
			int jobCount = PrinterDiscovery.GetPrinterJobCount(pinfo.PrinterName);
			StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(6, 1783888377, 6), jobCount));
			try
			{
				// Jobs are queued and the device is not ready, so the in-job query is used instead
				// of the normal one; the normal query is skipped entirely.
				if (jobCount != 0 && !PrinterDiscovery.IsDeviceReady(pinfo.PrinterName))
				{
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 5, 'z', 1760444498));
					// Only dwStatus is written here; outPortStatus stays 0 on this path.
					result = CePrnStsComInPrnJobAut(portNumber, out dwStatus);
					if (result == 0u)
					{
						return GetStatus.Errors.ERR_NO;
					}
					if (result == 50u)
					{
						StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.AssemblyHelper.DecodeString(16, 1783888181, 1), result));
						return GetStatus.Errors.ERR_UPDATE_DRIVER;
					}
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 2, 'Â', 1760444424), result));
					return GetStatus.Errors.ERR_COMMUNICATION;
				}
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModePause, string.Concat(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 4, 'e', 1760445372), pinfo.PrinterName, ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 3, 'G', 1760445353)));
				// With no queued jobs, or a ready device, the normal query runs first.
				result = CePrnGetStsCom(portNumber, out dwStatus, out outPortStatus);
				if (result == 0u)
				{
					return GetStatus.Errors.ERR_NO;
				}
				// Code 9 falls back to the in-job query. For example, 9 here followed by 0 there
				// returns ERR_NO, with dwStatus taken from the second call.
				if (result == 9u)
				{
					result = CePrnStsComInPrnJobAut(portNumber, out dwStatus);
					if (result == 0u)
					{
						return GetStatus.Errors.ERR_NO;
					}
					if (result == 50u)
					{
						StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.AssemblyHelper.DecodeString(23, 1783888181, 1), result));
						return GetStatus.Errors.ERR_UPDATE_DRIVER;
					}
					StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.ConfigurationHelper.DecodeString(null, 5, 'ý', 1760444431), result));
					return GetStatus.Errors.ERR_COMMUNICATION;
				}
				// Any other nonzero code is logged with the port status from this call.
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Format(ObfuscationAttribute.AssemblyHelper.DecodeString(28, 1783888289, 7), result, outPortStatus));
				return GetStatus.Errors.ERR_COMMUNICATION;
			}
			catch (Exception ex)
			{
				// Exceptions from the native calls or the readiness check end here as ERR_GENERIC.
				StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeStart, string.Concat(ObfuscationAttribute.AssemblyHelper.DecodeString(25, 1783888220, 2), ex));
				return GetStatus.Errors.ERR_GENERIC;
			}
		}
	}
}
