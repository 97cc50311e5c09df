using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CuPrinterStatusMonitorService;
using Logging;
using Microsoft.Win32;
using Xunit;

// The service keeps its state in statics, the registry and one named pipe: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CuPrinterStatusMonitorService.Tests
{
    /// <summary>
    /// A fresh test folder: the WMI stand-ins' instances (WMI_FOLDER), a log file, and no settings
    /// of the service left in the registry.
    /// </summary>
    public abstract class ServiceTestBase : IDisposable
    {
        protected const string ServiceKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Custom\CuPrinterStatusMonitorService";
        protected const string MailKey = ServiceKey + @"\Mail";
        protected readonly string Folder = Path.Combine(Path.GetTempPath(), "CuPrinterStatusMonitorService.Tests", Guid.NewGuid().ToString("N"));

        protected ServiceTestBase()
        {
            Directory.CreateDirectory(Path.Combine(Folder, "wmi", "Win32_Printer"));
            Environment.SetEnvironmentVariable("WMI_FOLDER", Path.Combine(Folder, "wmi"));
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Custom\CuPrinterStatusMonitorService", false);
            StatusLogger.StartWorker();
            StatusLogger.BasePath = Folder;
            StatusLogger.ActiveLogPath = Path.Combine(Folder, "status.log");
            StatusLogger.LogLevel = StatusLogger.ModeFinal;
        }

        public virtual void Dispose()
        {
            StatusLogger.LogLevel = StatusLogger.DefaultLevel;
        }

        /// <summary>A printer of the spooler, as its Win32_Printer instance.</summary>
        protected void AddPrinter(string name, uint attributes = 0, uint printerState = 0)
        {
            File.WriteAllText(Path.Combine(Folder, "wmi", "Win32_Printer", name),
                "Name=" + name + "\nPortName=USB001\nAttributes=" + attributes + "\nPrinterState=" + printerState + "\n");
        }

        protected static PrinterInfo UsbPrinter(string name)
        {
            return new PrinterInfo { PrinterName = name, PortType = PrinterInfo.PTYPE.USB, InterfaceNumber = 0 };
        }

        /// <summary>Waits for the log worker to write a line that contains text.</summary>
        protected string WaitForLogLine(string text)
        {
            string line = null;
            WaitUntil(() => (line = LogLines().FirstOrDefault(l => l.Contains(text))) != null);
            Assert.True(line != null, "no log line with: " + text);
            return line;
        }

        /// <summary>
        /// Polls with pauses rather than spinning: a spinning test thread starves the log worker,
        /// which runs at the lowest priority.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition)
        {
            for (int i = 0; i < 200; i++)
            {
                if (condition())
                {
                    return true;
                }
                Thread.Sleep(50);
            }
            return false;
        }

        protected string[] LogLines()
        {
            return File.Exists(StatusLogger.ActiveLogPath) ? File.ReadAllLines(StatusLogger.ActiveLogPath) : new string[0];
        }
    }

    /// <summary>The service as the service host drives it.</summary>
    public class TestService : MainService
    {
        public new IntPtr ServiceHandle => base.ServiceHandle;

        public void Start(params string[] args)
        {
            OnStart(args);
        }

        public void Stop()
        {
            OnStop();
        }
    }

    /// <summary>
    /// Debian's aiosmtpd on a free loopback port, keeping what it receives in a maildir.
    /// </summary>
    public sealed class SmtpServer : IDisposable
    {
        private readonly Process process;
        private readonly string maildir;

        public int Port { get; }

        public SmtpServer(string folder)
        {
            Port = FreePort();
            maildir = Path.Combine(folder, "maildir");
            process = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                "-m aiosmtpd -n -l 127.0.0.1:" + Port + " -c aiosmtpd.handlers.Mailbox " + maildir) { UseShellExecute = false });
            Assert.True(ServiceTestBase.WaitUntil(Accepts), "aiosmtpd did not start");
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>The raw messages received so far.</summary>
        public string[] Messages()
        {
            string received = Path.Combine(maildir, "new");
            return Directory.Exists(received) ? Directory.GetFiles(received).Select(File.ReadAllText).ToArray() : new string[0];
        }

        public string WaitForMessage()
        {
            ServiceTestBase.WaitUntil(() => Messages().Length > 0);
            return Assert.Single(Messages());
        }

        private bool Accepts()
        {
            try
            {
                using (new TcpClient("127.0.0.1", Port))
                {
                    return true;
                }
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
            }
            process.WaitForExit();
        }
    }
}
