using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace CuPrinterStatusMonitorServiceCDll
{
    /// <summary>
    /// One request or answer on the service's named pipe: its kind and the value it carries. On
    /// the pipe each message is a 4-byte length, in machine byte order, followed by that many
    /// bytes of the BinaryFormatter form of the message.
    /// </summary>
    [Serializable]
    public class MessageData : ISerializable
    {
        /// <summary>
        /// A request and its answer carry the same kind. Ack answers a request that has no answer
        /// of its own.
        /// </summary>
        public enum MsgType
        {
            Ack = 0,
            SetStatusBitMask = 1,
            SetSettings = 2,
            SetNotifications = 3,
            SetStatusPollingTime = 4,
            SetStatusNotifications = 5,
            GetNotifications = 6,
            GetStatusNotifications = 7,
            GetStatusBitMask = 8,
            GetTimeNotifications = 9,
            PrintersData = 10
        }

        public MsgType MessageType { get; set; }

        public object ObjectData { get; set; }

        public MessageData(MsgType messageType, object objectData)
        {
            MessageType = messageType;
            ObjectData = objectData;
        }

        protected MessageData(SerializationInfo info, StreamingContext context)
        {
            MessageType = (MsgType)info.GetInt32("MessageType");
            ObjectData = info.GetValue("ObjectData", typeof(object));
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("MessageType", (int)MessageType);
            info.AddValue("ObjectData", ObjectData, typeof(object));
        }

        /// <summary>
        /// Reads one message from the pipe. Returns null when the stream ends before the whole
        /// message has arrived, or when its bytes are not a MessageData.
        /// </summary>
        public static MessageData DataReceiveFromPipe(Stream stream)
        {
            byte[] length = ReadBytes(stream, 4);
            int count = length == null ? -1 : BitConverter.ToInt32(length, 0);
            if (count < 0)
            {
                return null;
            }

            byte[] body = ReadBytes(stream, count);
            if (body == null)
            {
                return null;
            }

            try
            {
                using (MemoryStream memory = new MemoryStream(body))
                {
                    return new BinaryFormatter().Deserialize(memory) as MessageData;
                }
            }
            catch (SerializationException)
            {
                return null;
            }
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            int offset = 0;
            while (offset < count)
            {
                // Read may return fewer bytes than asked; zero means the stream has ended.
                int read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    return null;
                }
                offset += read;
            }
            return buffer;
        }
    }
}
