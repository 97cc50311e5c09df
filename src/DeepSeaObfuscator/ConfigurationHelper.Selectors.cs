/*
 * Each method wraps one framework or service-library operation: installer text, SMTP field reads,
 * waits, process modules, stream writes, bit vectors, file times, message types,
 * content-disposition dates, pipe answers and GC handles. The wrapped operation runs only when its
 * two selector arguments match. Each method XORs the two selectors, subtracts a fixed constant and
 * runs the operation only for the matching result. A mismatch gives null, false, a default value
 * or 7, or does nothing, and raises no exception of its own. The methods share no state, so they
 * can be called in any order.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net.Mime;
using System.Runtime.InteropServices;
using System.Security;
using System.ServiceProcess;
using System.Threading;

using CuPrinterStatusMonitorServiceCDll;

namespace DeepSeaObfuscator
{
    internal sealed partial class ObfuscationAttribute : Attribute
    {
        internal sealed partial class ConfigurationHelper
        {
            [SecuritySafeCritical]
            internal static void AssignServiceInstallerText<TInstaller, TText>(TInstaller installer, TText text, short selectorA, short selectorB) where TInstaller : ServiceInstaller where TText : class
            {
                // An XOR of 96 sets Description, 97 sets DisplayName and 98 sets ServiceName; for
                // example, 100 ^ 4 = 96 selects Description. Any other value leaves the installer
                // unchanged. The cast through object lets a null text through but throws
                // InvalidCastException for a non-string value.
                switch ((selectorB ^ selectorA) - 96)
                {
                    case 0:
                        installer.Description = (string)(object)text;
                        break;
                    case 1:
                        installer.DisplayName = (string)(object)text;
                        break;
                    case 2:
                        installer.ServiceName = (string)(object)text;
                        break;
                }
            }

            [SecuritySafeCritical]
            internal static string ReadMailField<TParams>(TParams parameters, short selectorA, short selectorB) where TParams : SMTPParams
            {
                string value;
                // An XOR of 95 reads AddressFromDescription, 96 reads AddressFrom and 97 reads
                // Body.
                switch ((selectorB ^ selectorA) - 95)
                {
                    case 0:
                        value = parameters.AddressFromDescription;
                        break;
                    case 1:
                        value = parameters.AddressFrom;
                        break;
                    case 2:
                        value = parameters.Body;
                        break;
                    default:
                        value = null;
                        break;
                }
                // An unmatched selector returns null.
                return value;
            }

            [SecuritySafeCritical]
            internal static bool TryWaitOne<THandle>(THandle handle, int millisecondsTimeout, char selectorA, short selectorB) where THandle : WaitHandle
            {
                // The char selector widens to int before the XOR. On a mismatch the method returns
                // false without waiting, so the caller sees the same result as a timeout.
                if ((selectorA ^ selectorB) - 124 == 0)
                {
                    return handle.WaitOne(millisecondsTimeout);
                }
                return false;
            }

            [SecuritySafeCritical]
            internal static ProcessModuleCollection GetProcessModules<TProcess>(TProcess process, short selectorA, short selectorB) where TProcess : Process
            {
                // The match needs an XOR of 77; otherwise no module list is read and null comes
                // back.
                if ((selectorB ^ selectorA) - 77 == 0)
                {
                    return process.Modules;
                }
                return null;
            }

            [SecuritySafeCritical]
            internal static string GetModuleName<TModule>(TModule module, short selectorA, short selectorB) where TModule : ProcessModule
            {
                // The match needs an XOR of 63; otherwise null is returned in place of the module
                // name.
                if ((selectorB ^ selectorA) - 63 == 0)
                {
                    return module.ModuleName;
                }
                return null;
            }

            [SecuritySafeCritical]
            internal static void WriteBytes<TStream>(TStream stream, byte[] buffer, int offset, int count, short selectorA, short selectorB) where TStream : Stream
            {
                // The write happens only for an XOR of 121; on a mismatch nothing is written and
                // the stream position stays the same.
                if ((selectorB ^ selectorA) - 121 == 0)
                {
                    stream.Write(buffer, offset, count);
                }
            }

            [SecuritySafeCritical]
            internal static int CreateBitMask(int previous, short selectorA, short selectorB)
            {
                // CreateMask returns the bit just above previous: 0 gives 1, 1 gives 2 and 4 gives
                // 8. It throws when previous is already the highest bit. A selector mismatch
                // returns 7, which is not a single-bit mask.
                if ((selectorB ^ selectorA) - 77 == 0)
                {
                    return BitVector32.CreateMask(previous);
                }
                return 7;
            }

            [SecuritySafeCritical]
            internal static DateTime GetLastWriteTime<TInfo>(TInfo info, int selectorA, char selectorB) where TInfo : FileSystemInfo
            {
                // The match needs an XOR of 51. A mismatch returns default(DateTime), which equals
                // DateTime.MinValue.
                if ((selectorB ^ selectorA) - 51 == 0)
                {
                    return info.LastWriteTime;
                }
                return default(DateTime);
            }

            [SecuritySafeCritical]
            internal static DateTime GetFileTime<TPath>(TPath path, char selectorA, int selectorB) where TPath : class
            {
                // An XOR of 61 gives the creation time and 62 gives the last write time, both in
                // local time. The path is cast to string, so a non-string argument throws
                // InvalidCastException.
                switch ((selectorA ^ selectorB) - 61)
                {
                    case 0:
                        return File.GetCreationTime((string)(object)path);
                    case 1:
                        return File.GetLastWriteTime((string)(object)path);
                    default:
                        return default(DateTime);
                }
            }

            [SecuritySafeCritical]
            internal static MessageData.MsgType GetMessageType<TMessage>(TMessage message, short selectorA, char selectorB) where TMessage : MessageData
            {
                // A mismatch returns the enum's zero value, which callers cannot tell apart from a
                // real MessageType of zero.
                if ((selectorA ^ selectorB) - 109 == 0)
                {
                    return message.MessageType;
                }
                return default(MessageData.MsgType);
            }

            [SecuritySafeCritical]
            internal static void SetModificationDate<TDisposition>(TDisposition disposition, DateTime date, char selectorA, short selectorB) where TDisposition : ContentDisposition
            {
                // ModificationDate is set only for an XOR of 124; otherwise the disposition keeps
                // its current value.
                if ((selectorA ^ selectorB) - 124 == 0)
                {
                    disposition.ModificationDate = date;
                }
            }

            [SecuritySafeCritical]
            internal static void SetBitValue(ref BitVector32 vector, int bit, bool value, int selectorA, int selectorB)
            {
                // The vector is passed by ref because BitVector32 is a struct, so a change made to
                // a copy would be lost. The int indexer treats bit as a mask and sets or clears
                // every bit in it.
                if ((selectorB ^ selectorA) - 96 == 0)
                {
                    vector[bit] = value;
                }
            }

            [SecuritySafeCritical]
            internal static void SetReadDate<TDisposition>(TDisposition disposition, DateTime date, int selectorA, int selectorB) where TDisposition : ContentDisposition
            {
                // ReadDate is set only when the XOR is 96.
                if ((selectorB ^ selectorA) - 96 == 0)
                {
                    disposition.ReadDate = date;
                }
            }

            [SecuritySafeCritical]
            internal static MessageData CreateAnswerMessage(short selectorA, char selectorB)
            {
                MessageData answer;
                // An XOR of 115 builds an Ack answer and 116 builds a SetStatusBitMask answer. Any
                // other value gives null with no message created.
                switch ((selectorA ^ selectorB) - 115)
                {
                    case 0:
                        answer = Pipes.CreateAnswer_Ack();
                        break;
                    case 1:
                        answer = Pipes.CreateAnswer_SetStatusBitMask();
                        break;
                    default:
                        answer = null;
                        break;
                }
                return answer;
            }

            [SecuritySafeCritical]
            internal static MessageData CreateSettingsAnswer(short selectorA, int selectorB)
            {
                MessageData answer;
                // An XOR of 3 builds a SetSettings answer and 4 builds a SetNotifications answer;
                // for example, 1 ^ 2 = 3.
                switch ((selectorA ^ selectorB) - 3)
                {
                    case 0:
                        answer = Pipes.CreateAnswer_SetSettings();
                        break;
                    case 1:
                        answer = Pipes.CreateAnswer_SetNotifications();
                        break;
                    default:
                        answer = null;
                        break;
                }
                return answer;
            }

            [SecuritySafeCritical]
            internal static GCHandle AllocateHandle<TValue>(TValue value, GCHandleType handleType, short selectorA, char selectorB)
            {
                // On a match the caller owns the new handle and must free it. A mismatch returns a
                // default GCHandle whose IsAllocated is false, which callers can test before using
                // it.
                if ((selectorA ^ selectorB) - 5 == 0)
                {
                    return GCHandle.Alloc(value, handleType);
                }
                return default(GCHandle);
            }
        }
    }
}
