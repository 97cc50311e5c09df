using System;
using System.ServiceProcess;
using Logging;

namespace CuPrinterStatusMonitorService
{
    /// <summary>
    /// Keeps one status record per service handle.
    /// </summary>
    public class ServiceStatusManager
    {
        IntPtr ServiceHandle = IntPtr.Zero;

        /// <summary>
        /// The handle that SetServiceStatus takes can't be queried, so this record is the service's
        /// own: it starts as a service in its own process and keeps what the last SetStatus set.
        /// </summary>
        Win32.ServiceStatus ServiceStatus = new Win32.ServiceStatus { dwServiceType = Win32.SERVICE_WIN32_OWN_PROCESS };

        public ServiceStatusManager(IntPtr handle)
        {
            ServiceHandle = handle;
        }

        public void SetStatus(Win32.ServiceState ssvalue)
        {
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Setting service status: " + ssvalue);
            // Only the wait hint and state change; the rest keeps what the record holds.
            // The hint is in milliseconds, so 100000 gives the service control manager 100 seconds
            // before the next status update is due.
            ServiceStatus.dwWaitHint = 100000;
            ServiceStatus.dwCurrentState = ssvalue;
            Win32.SetServiceStatus(ServiceHandle, ref ServiceStatus);
        }

        public Win32.ServiceState GetStatus()
        {
            return ServiceStatus.dwCurrentState;
        }
    }
}
