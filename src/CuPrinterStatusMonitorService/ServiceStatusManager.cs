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

        Win32.ServiceStatus ServiceStatus = new Win32.ServiceStatus();  

        public ServiceStatusManager(IntPtr handle)
        {
            ServiceHandle = handle;
        }

        public void SetStatus(Win32.ServiceState ssvalue)
        {
            StatusLogger.WriteEntry(StatusLogger.GetCallerName(), StatusLogger.ModeRun, "Setting service status: " + ssvalue);
            // Refreshing the fields first means only the wait hint and state change, while the
            // rest keeps what the service control manager holds.
            Win32.QueryServiceStatus(ServiceHandle, ref ServiceStatus);
            // The hint is in milliseconds, so 100000 gives the service control manager 100 seconds
            // before the next status update is due.
            ServiceStatus.dwWaitHint = 100000;
            ServiceStatus.dwCurrentState = ssvalue;
            Win32.SetServiceStatus(ServiceHandle, ref ServiceStatus);
        }

        public Win32.ServiceState GetStatus()
        {
            Win32.QueryServiceStatus(ServiceHandle, ref ServiceStatus);            
            return ServiceStatus.dwCurrentState;
        }
    }
}
