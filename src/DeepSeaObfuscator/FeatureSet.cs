/*
 * Static helpers that each run one operation behind a numeric gate: reading a management property,
 * converting to a boolean, checking a timer, comparing types, dates or strings, deriving bytes,
 * setting a cipher's key or IV, reading mail, message or SMTP fields, building pipe answers and
 * decoding Base64. Every method XORs its two numeric arguments and subtracts a fixed constant. A
 * result of zero, or a small index in the switch-based methods, runs the real operation. Anything
 * else returns a fixed fallback. The methods share no state, so a caller gets the real result only
 * by passing a matching argument pair.
 */
using System;
using System.Management;
using System.Net.Mail;
using System.Reflection;
using System.Security;
using System.Security.Cryptography;
using CuPrinterStatusMonitorServiceCDll;

namespace DeepSeaObfuscator
{
    internal sealed partial class ObfuscationAttribute : Attribute
    {
        internal sealed partial class FeatureSet
        {
            /// <summary>
            /// Reads the named property through the object's indexer only when key XOR check is 91,
            /// and otherwise returns null, so a null result does not by itself mean the property is
            /// empty. The name is cast through object to string, so a non-string TName throws
            /// InvalidCastException.
            /// </summary>
            [SecuritySafeCritical]
            internal static object GetPropertyValue<TName, TSource>(TSource source, TName propertyName, char key, int check)
                where TName : class
                where TSource : ManagementBaseObject
            {
                if ((key ^ check) - 91 != 0)
                    return null;
                return source[(string)(object)propertyName];
            }

            /// <summary>
            /// A gate mismatch returns false, which the caller cannot tell apart from a value that
            /// really converts to false.
            /// </summary>
            [SecuritySafeCritical]
            internal static bool ConvertToBoolean<TValue>(TValue value, short check, char key)
            {
                if ((check ^ key) - 116 != 0)
                    return false;
                return System.Convert.ToBoolean(value);
            }

            /// <summary>
            /// A mismatched pair reports the timer as disabled rather than throwing.
            /// </summary>
            [SecuritySafeCritical]
            internal static bool IsTimerEnabled<TTimer>(TTimer timer, short check, short key)
                where TTimer : System.Timers.Timer
            {
                if ((check ^ key) - 64 != 0)
                    return false;
                return timer.Enabled;
            }

            /// <summary>
            /// Compares with the Type equality operator and needs check XOR key to be 56; otherwise
            /// it returns false.
            /// </summary>
            [SecuritySafeCritical]
            internal static bool AreTypesEqual<TRight, TLeft>(TLeft left, TRight right, short key, int check)
                where TRight : Type
                where TLeft : Type
            {
                if ((check ^ key) - 56 != 0)
                    return false;
                return left == right;
            }

            /// <summary>
            /// Needs key XOR check to be 65 to request count bytes from the deriver; a mismatch
            /// returns null without touching the deriver.
            /// </summary>
            [SecuritySafeCritical]
            internal static byte[] GetDerivedBytes<TDerive>(TDerive deriveBytes, int count, int key, char check)
                where TDerive : DeriveBytes
            {
                if ((key ^ check) - 65 != 0)
                    return null;
                return deriveBytes.GetBytes(count);
            }

            [SecuritySafeCritical]
            internal static void SetKeyAndIv<TAlgorithm>(TAlgorithm algorithm, byte[] value, int key, int check)
                where TAlgorithm : SymmetricAlgorithm
            {
                // The index picks the target: XOR 72 sets Key, XOR 73 sets IV, and any other value
                // returns without doing anything. A value whose length the algorithm does not
                // support makes the setter throw CryptographicException.
                switch ((check ^ key) - 72)
                {
                    case 0:
                        algorithm.Key = value;
                        break;
                    case 1:
                        algorithm.IV = value;
                        break;
                }
            }

            [SecuritySafeCritical]
            internal static bool IsEarlierThan(DateTime first, DateTime second, char key, int check)
            {
                // Unlike the other boolean gates, a mismatch here returns true, so callers see the
                // first date as earlier.
                if ((check ^ key) - 15 != 0)
                    return true;
                return first < second;
            }

            [SecuritySafeCritical]
            internal static int CompareStrings<TRight, TLeft>(TLeft left, TRight right, short key, char check)
                where TRight : class
                where TLeft : class
            {
                // A mismatch returns 5, a positive value that reads as "left sorts after right".
                // The real path calls string.CompareTo, which is culture-sensitive and throws if
                // left is null.
                if ((check ^ key) - 94 != 0)
                    return 5;
                return ((string)(object)left).CompareTo((string)(object)right);
            }

            [SecuritySafeCritical]
            internal static AttachmentCollection GetAttachments<TMessage>(TMessage message, char check, int key)
                where TMessage : MailMessage
            {
                // Returns the message's attachment collection only when check XOR key is 111, and
                // null otherwise.
                if ((check ^ key) - 111 != 0)
                    return null;
                return message.Attachments;
            }

            [SecuritySafeCritical]
            internal static object GetMessageObjectData<TMessage>(TMessage message, short check, char key)
                where TMessage : MessageData
            {
                // Gate value is 21; a mismatch yields null instead of the payload.
                if ((key ^ check) - 21 != 0)
                    return null;
                return message.ObjectData;
            }

            [SecuritySafeCritical]
            internal static MessageData BuildAnswerMessage(int selector, char key)
            {
                MessageData answer;
                // For example, selector XOR key equal to 37 gives index 1 and so the
                // status-notifications answer; 36 gives the polling-time answer.
                switch ((selector ^ key) - 36)
                {
                    case 0:
                        answer = Pipes.CreateAnswer_SetStatusPollingTime();
                        break;
                    case 1:
                        answer = Pipes.CreateAnswer_SetStatusNotifications();
                        break;
                    default:
                        answer = null;
                        break;
                }
                // Unmatched selectors give null.
                return answer;
            }

            [SecuritySafeCritical]
            internal static MessageData BuildNotificationsMessage(uint notifications, int check, int key)
            {
                MessageData answer;
                // Index 0 builds the get-notifications answer and index 1 the
                // get-status-notifications answer, both carrying the given notifications value
                // unchanged.
                switch ((key ^ check) - 49)
                {
                    case 0:
                        answer = Pipes.CreateAnswer_GetNotifications(notifications);
                        break;
                    case 1:
                        answer = Pipes.CreateAnswer_GetStatusNotifications(notifications);
                        break;
                    default:
                        answer = null;
                        break;
                }
                // Unmatched selectors give null.
                return answer;
            }

            [SecuritySafeCritical]
            internal static Type GetReflectedType<TMember>(TMember member, short check, char key)
                where TMember : MemberInfo
            {
                Type result;
                // A mismatch returns a fixed delegate type rather than null, so the result cannot
                // signal failure by being null.
                if ((key ^ check) - 73 != 0)
                    result = typeof(CuPrinterStatusMonitorService.ServiceTypes.EthPrinterOpenDelegate);
                else
                    result = member.ReflectedType;
                return result;
            }

            [SecuritySafeCritical]
            internal static Type GetExceptionType<TException>(TException exception, short check, short key)
                where TException : Exception
            {
                Type result;
                // On the real path GetType gives the runtime type, so a derived exception reports
                // its own class, not TException.
                if ((check ^ key) - 72 != 0)
                    result = typeof(CuPrinterStatusMonitorService.ServiceTypes.EthStatusDelegate);
                else
                    result = exception.GetType();
                return result;
            }

            [SecuritySafeCritical]
            internal static string GetSmtpParameter<TParams>(TParams parameters, short check, short key)
                where TParams : SMTPParams
            {
                string result;
                // Index 0 returns the subject, 1 the server name and 2 the credential username;
                // any other index gives null.
                switch ((check ^ key) - 67)
                {
                    case 0:
                        result = parameters.Subject;
                        break;
                    case 1:
                        result = parameters.ServerName;
                        break;
                    case 2:
                        result = parameters.CredentialUsername;
                        break;
                    default:
                        result = null;
                        break;
                }
                return result;
            }

            [SecuritySafeCritical]
            internal static byte[] DecodeBase64<TText>(TText text, short check, short key) where TText : class
            {
                // FromBase64String throws FormatException on malformed text and
                // ArgumentNullException when text is null.
                if ((check ^ key) - 72 != 0)
                    return null;
                return System.Convert.FromBase64String((string)(object)text);
            }
        }
    }
}
