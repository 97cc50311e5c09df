using System;
using System.IO.Pipes;

namespace CuPrinterStatusMonitorServiceCDll
{
    /// <summary>
    /// The service's named pipe and the answers it sends back, one builder per answer kind.
    /// </summary>
    public static class Pipes
    {
        public const string PIPE_NAME = "CuPrinterStatusMonitorServicePipe";

        /// <summary>
        /// Creates a new listening pipe in server and starts waiting for one client; the callback
        /// runs when a client connects and must end the wait with the result returned here.
        /// </summary>
        public static IAsyncResult CreateServerPipe(ref NamedPipeServerStream server, AsyncCallback callback)
        {
            server = new NamedPipeServerStream(PIPE_NAME, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            return server.BeginWaitForConnection(callback, server);
        }

        public static MessageData CreateAnswer_Ack()
        {
            return new MessageData(MessageData.MsgType.Ack, null);
        }

        public static MessageData CreateAnswer_SetStatusBitMask()
        {
            return new MessageData(MessageData.MsgType.SetStatusBitMask, null);
        }

        public static MessageData CreateAnswer_SetSettings()
        {
            return new MessageData(MessageData.MsgType.SetSettings, null);
        }

        public static MessageData CreateAnswer_SetNotifications()
        {
            return new MessageData(MessageData.MsgType.SetNotifications, null);
        }

        public static MessageData CreateAnswer_SetStatusPollingTime()
        {
            return new MessageData(MessageData.MsgType.SetStatusPollingTime, null);
        }

        public static MessageData CreateAnswer_SetStatusNotifications()
        {
            return new MessageData(MessageData.MsgType.SetStatusNotifications, null);
        }

        public static MessageData CreateAnswer_GetNotifications(uint notifications)
        {
            return new MessageData(MessageData.MsgType.GetNotifications, notifications);
        }

        public static MessageData CreateAnswer_GetStatusNotifications(uint statusNotifications)
        {
            return new MessageData(MessageData.MsgType.GetStatusNotifications, statusNotifications);
        }

        public static MessageData CreateAnswer_GetStatusBitMask(uint statusBitMask)
        {
            return new MessageData(MessageData.MsgType.GetStatusBitMask, statusBitMask);
        }

        public static MessageData CreateAnswer_GetTimeNotifications(uint timeNotifications)
        {
            return new MessageData(MessageData.MsgType.GetTimeNotifications, timeNotifications);
        }

        /// <summary>
        /// Each entry describes one monitored printer.
        /// </summary>
        public static MessageData CreateAnswer_PrintersData(object[] printersData)
        {
            return new MessageData(MessageData.MsgType.PrintersData, printersData);
        }
    }
}
