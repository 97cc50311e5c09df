/*
 * Drives a TestService the way its clients do. Requests go either straight into
 * CheckMessageDataComand or, as packed bytes, through the named pipe that Start opens and Stop
 * closes. Each test checks the answer and what the request left behind: registry values, spooler
 * status, log lines or mail at a local SMTP server. Most tests that call Start stop the service in
 * a finally block, so a failed assertion doesn't leave the pipe to the next test.
 */
using System.IO;
using System.IO.Pipes;
using System.Reflection;
using CuPrinterStatusMonitorServiceCDll;
using Custom.CuPrinterStatusMonitorService;
using Logging;
using Microsoft.Win32;
using Xunit;

namespace CuPrinterStatusMonitorService.Tests
{
    public class MainServiceTests : ServiceTestBase
    {
        private readonly TestService service = new TestService();

        /// <summary>
        /// Skips the pipe and returns the handler's answer directly, so these checks don't depend
        /// on pipe timing.
        /// </summary>
        private MessageData Ask(MessageData.MsgType kind, object value = null)
        {
            return service.CheckMessageDataComand(new MessageData(kind, value));
        }

        /// <summary>One request as a pipe client sends it; a client that leaves at once reads no answer.</summary>
        private static MessageData AskThroughThePipe(MessageData.MsgType kind, object value = null, bool waitForTheAnswer = true)
        {
            // Connect throws TimeoutException when no server instance shows up within 5 seconds.
            using (NamedPipeClientStream client = new NamedPipeClientStream(".", Pipes.PIPE_NAME, PipeDirection.InOut))
            {
                client.Connect(5000);
                // Packed the way any client packs a request, with 0 for the two trailing
                // arguments.
                byte[] request = ProjectInstaller.PackMessage(new MessageData(kind, value), 0, 0);
                client.Write(request, 0, request.Length);
                // A client that doesn't wait returns null, and disposing it closes its end of the
                // pipe before any answer is read.
                return waitForTheAnswer ? MessageData.DataReceiveFromPipe(client) : null;
            }
        }

        [Fact]
        public void TheServiceStartsAnswersItsPipeAndStops()
        {
            service.Start("-looptime", "300000", "-logverbosity", "6");
            WaitForLogLine("Service started.");
            // The registry's polling time is 500 after Start, while the -looptime value shows up
            // in LoopTime instead.
            Assert.Equal(500, Registry.GetValue(ServiceKey, "Status Polling Time", null));
            Assert.Equal(300000, service.LoopTime);
            // The stand-in's service control manager holds the state that the service set.
            Win32.ServiceStatus status = new Win32.ServiceStatus();
            // The service's own handle must report SERVICE_RUNNING once Start has returned.
            Assert.True(Win32.QueryServiceStatus(service.ServiceHandle, ref status));
            Assert.Equal(Win32.ServiceState.SERVICE_RUNNING, status.dwCurrentState);

            // A real round trip: the answer comes back with the request's message type and the
            // default notification time.
            MessageData answer = AskThroughThePipe(MessageData.MsgType.GetTimeNotifications);

            Assert.Equal(MessageData.MsgType.GetTimeNotifications, answer.MessageType);
            Assert.Equal(GenericConst.PROP_NOTIFICATIONS_TIMEDEFAULT, answer.ObjectData);

            service.Stop();
            WaitForLogLine("Releasing printer notifications.");
        }

        [Fact]
        public void AStoppedServiceNoLongerListensToItsPipe()
        {
            service.Start("-looptime", "300000");
            service.Stop();

            using (NamedPipeClientStream client = new NamedPipeClientStream(".", Pipes.PIPE_NAME, PipeDirection.InOut))
            {
                // With no server instance left after Stop, Connect gives up after 500 ms.
                Assert.Throws<System.TimeoutException>(() => client.Connect(500));
            }
        }

        [Fact]
        public void ARequestThatFailsLeavesThePipeToTheNext()
        {
            service.Start("-looptime", "300000", "-logverbosity", "6");
            try
            {
                // A value that is no number fails the request before its answer.
                AskThroughThePipe(MessageData.MsgType.SetStatusBitMask, "no number", waitForTheAnswer: false);
                // The log line shows the failed request was handled before the next client
                // connects.
                WaitForLogLine("Pipe request failed");

                // A pipe left to the failed client would take the next one's request and never answer.
                var next = System.Threading.Tasks.Task.Run(() => AskThroughThePipe(MessageData.MsgType.GetTimeNotifications));
                // The next client runs on a task, so a hang shows up as a failed 10-second wait
                // instead of a blocked test run.
                Assert.True(next.Wait(10000), "the next client got no answer");
                Assert.Equal(MessageData.MsgType.GetTimeNotifications, next.Result.MessageType);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void ASetRequestIsStoredAndAGetRequestReturnsIt()
        {
            service.Start("-looptime", "300000");
            // A separate RegistryKeys reads the registry, proving each Set was stored and not only
            // held by the service.
            RegistryKeys keys = new RegistryKeys();
            try
            {
                Assert.Equal(MessageData.MsgType.SetStatusBitMask, Ask(MessageData.MsgType.SetStatusBitMask, 0x10u).MessageType);
                Assert.Equal(0x10u, Ask(MessageData.MsgType.GetStatusBitMask).ObjectData);
                Assert.Equal(0x10u, keys.RegistryKeysReadStatusFlag());

                Ask(MessageData.MsgType.SetNotifications, GenericConst.NOTIFICATIONS_EMAIL);
                Assert.Equal(GenericConst.NOTIFICATIONS_EMAIL, Ask(MessageData.MsgType.GetNotifications).ObjectData);
                Assert.Equal(GenericConst.NOTIFICATIONS_EMAIL, keys.RegistryKeysReadNotifications());

                Ask(MessageData.MsgType.SetStatusNotifications, GenericConst.PAPERJAM);
                Assert.Equal(GenericConst.PAPERJAM, Ask(MessageData.MsgType.GetStatusNotifications).ObjectData);
                Assert.Equal(GenericConst.PAPERJAM, keys.RegistryKeysReadStatusNotifications());

                // The new polling time must also reach the non-public Timer, read through
                // reflection.
                Assert.Equal(MessageData.MsgType.SetStatusPollingTime, Ask(MessageData.MsgType.SetStatusPollingTime, 1000).MessageType);
                Assert.Equal(1000, keys.RegistryKeysReadStatusPollingTime());
                var timer = (System.Timers.Timer)typeof(MainService).GetField("Timer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(service);
                Assert.Equal(1000, timer.Interval);

                // No request here changed the notification time, so it is still the default; Ack
                // is echoed with its own type.
                Assert.Equal(GenericConst.PROP_NOTIFICATIONS_TIMEDEFAULT, Ask(MessageData.MsgType.GetTimeNotifications).ObjectData);
                Assert.Equal(MessageData.MsgType.Ack, Ask(MessageData.MsgType.Ack).MessageType);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void APollingTimeOutOfRangeIsAnsweredButNeitherStoredNorApplied()
        {
            Assert.Equal(MessageData.MsgType.SetStatusPollingTime, Ask(MessageData.MsgType.SetStatusPollingTime, 0).MessageType);

            // Nothing was stored, so this first read seeds and returns MINPOLLINGTIME.
            Assert.Equal(GenericConst.MINPOLLINGTIME, new RegistryKeys().RegistryKeysReadStatusPollingTime());
        }

        [Fact]
        public void NewSettingsResetThePrintersTheyLeaveOutAndAreStored()
        {
            AddPrinter("Usb", printerState: 5);
            AddPrinter("Eth", printerState: 5);
            service.Start("-looptime", "300000", "-printersname", "Usb");
            // Eth is built from the USB template with its port changed to ETH, so the list holds
            // one printer of each port type.
            PrinterInfo eth = UsbPrinter("Eth");
            eth.PortType = PrinterInfo.PTYPE.ETH;
            service.PrinterInfoArray = new[] { UsbPrinter("Usb"), eth };
            try
            {
                // Keeping only USB printers: Usb keeps its status 5, Eth is reset to 0, the
                // setting is stored and PortsSupported becomes 1.
                Assert.Equal(MessageData.MsgType.SetSettings, Ask(MessageData.MsgType.SetSettings, GenericConst.SETTINGS_INC_PRN_USB).MessageType);

                Assert.Equal(5u, PrinterDiscovery.GetPrinterStatus("Usb"));
                Assert.Equal(0u, PrinterDiscovery.GetPrinterStatus("Eth"));
                Assert.Equal(GenericConst.SETTINGS_INC_PRN_USB, new RegistryKeys().RegistryKeysReadSettings());
                Assert.Equal(1, service.PortsSupported);
                // The hidden discovery strings stop the new list; the printers already known stay.
                Assert.Equal(2, service.PrinterInfoArray.Length);
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void PrintersDataListsEachPrinterWithItsPortAndLastStatus()
        {
            service.PrinterInfoArray = new[] { UsbPrinter("P1") };
            service.PrinterInfoArray[0].LastStatus = 0x10;

            object[] printers = (object[])Ask(MessageData.MsgType.PrintersData).ObjectData;

            // Each entry is name, port type as text and LastStatus as a long, so 0x10 must compare
            // as 0x10L.
            Assert.Equal(new object[] { "P1", "USB", 0x10L }, (object[])Assert.Single(printers));
        }

        [Fact]
        public void AConfigurationChangeMarksThePrinterListForRebuilding()
        {
            service.Start("-looptime", "300000");
            try
            {
                Assert.False(service.IsChangedSomething());
                // Adds a Win32_PrinterConfiguration instance file, which the service must detect
                // as a configuration change.
                Directory.CreateDirectory(Path.Combine(Folder, "wmi", "Win32_PrinterConfiguration"));
                File.WriteAllText(Path.Combine(Folder, "wmi", "Win32_PrinterConfiguration", "P9"), "Name=P9\n");

                WaitForLogLine("Printer configuration change detected.");
                // Reading the flag clears it: true once after the change, then false.
                Assert.True(service.IsChangedSomething());
                Assert.False(service.IsChangedSomething());
            }
            finally
            {
                service.Stop();
            }
        }

        [Fact]
        public void AnOfflinePrinterIsMailedFromAnEmailWorkerThatLogsItsResult()
        {
            // Attribute 0x400 makes the printer unavailable, as
            // IsPrinterAvailableFollowsTheWorkOfflineAttribute shows.
            AddPrinter("P1", attributes: 0x400);
            // Email and offline notices are on, and a notification time of 0 lets the second
            // LoopCheck notify again at once.
            Registry.SetValue(ServiceKey, "Notifications", 1);
            Registry.SetValue(ServiceKey, "Offline Notification", 1);
            Registry.SetValue(ServiceKey, "Time Send Notifications(Sec)", 0);
            SmtpServer smtp = new SmtpServer(Folder);
            Registry.SetValue(MailKey, "ServerName", "127.0.0.1");
            Registry.SetValue(MailKey, "ServerPort", smtp.Port);
            Registry.SetValue(MailKey, "Address From", "monitor@example.com");
            Registry.SetValue(MailKey, "Address To", new[] { "admin@example.com" }, RegistryValueKind.MultiString);
            service.Start("-looptime", "300000", "-logverbosity", "6");
            service.PrinterInfoArray = new[] { UsbPrinter("P1") };
            try
            {
                service.LoopCheck();

                Assert.True(service.PrinterInfoArray[0].LastOffline);
                // The mail goes out from a worker, so the test waits for the message at the server
                // and then for the worker's log line.
                Assert.Contains("Subject: " + GenericConst.MAIL_SUBJECT, smtp.WaitForMessage());
                WaitForLogLine("E-mail sending finished.");

                // With the server gone, the second check's mail fails and the worker logs
                // ERR_SENDING_EMAIL.
                smtp.Dispose();
                service.LoopCheck();
                WaitForLogLine(GenericConst.LOG_RESULT_SEND_MAIL + SMTPParams.SMTPParamsError.ERR_SENDING_EMAIL);
            }
            finally
            {
                smtp.Dispose();
                service.Stop();
            }
        }
    }
}
