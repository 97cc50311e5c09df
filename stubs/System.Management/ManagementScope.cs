// Stand-in for WMI (System.Management) where the real one is missing (Mono on Linux): reads instances from a folder.

namespace System.Management
{
    public enum ImpersonationLevel
    {
        Default,
        Anonymous,
        Identify,
        Impersonate,
        Delegate,
    }

    public class ManagementPath
    {
        private ManagementPath(string path) => Path = path;

        public static ManagementPath DefaultPath => new ManagementPath(@"\\.\root\cimv2");

        public string Path { get; }
    }

    public class ConnectionOptions
    {
        public ImpersonationLevel Impersonation { get; set; }

        public bool EnablePrivileges { get; set; }
    }

    public class ManagementScope
    {
        // The namespace path is not used: every class comes from the WMI_FOLDER folder.
        public ManagementScope(ManagementPath path, ConnectionOptions options)
        {
            Options = options ?? new ConnectionOptions();
        }

        public ConnectionOptions Options { get; }

        /// <summary>Looks up the folder; an unset WMI_FOLDER only means no class has instances.</summary>
        public void Connect() => WmiFolder.Root();
    }
}
