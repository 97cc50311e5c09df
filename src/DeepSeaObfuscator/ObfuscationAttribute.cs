/*
 * Each static method forwards one call to a framework or library member (an atomic exchange,
 * stream reads and closes, raw assembly loading, BitVector32 access, a service installer's start
 * type, pipe replies) and returns its result unchanged. No state is shared between methods. The
 * trailing integer and char parameters are ignored everywhere except CreateStatusMessage, where
 * two shorts choose the reply. Generic constraints let each method accept any subclass of the
 * member's declaring type.
 */
using System.Security;
using System.Security.Principal;
using System.Security.Permissions;
using System.ServiceProcess;
using System;
using Microsoft.Win32;
using System.Collections;
using System.Net.Mail;
using System.IO;
using CuPrinterStatusMonitorServiceCDll;
using System.Collections.Generic;
using System.Management;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Configuration.Install;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Net.NetworkInformation;
using System.Reflection;
namespace DeepSeaObfuscator
{
  internal sealed partial class ObfuscationAttribute : Attribute
  {
    [SecuritySafeCritical]
    internal static int SwapInt(ref int target, int value, int check1, int check2)
    {
      // The exchange is atomic and returns the value target held before the write, not the new
      // value.
      return Interlocked.Exchange(ref target, value);
    }

    [SecuritySafeCritical]
    internal static IEnumerator GetCollectionEnumerator<T>(T collection, char check1, short check2)
      where T : ReadOnlyCollectionBase
    {
      return collection.GetEnumerator();
    }

    [SecuritySafeCritical]
    internal static void SetServiceStartType<T>(T installer, ServiceStartMode startMode, int check1, int check2)
      where T : ServiceInstaller
    {
      installer.StartType = startMode;
    }

    [SecuritySafeCritical]
    internal static void DisposeComponent<T>(T component, int check1, int check2)
      where T : Component
    {
      component.Dispose();
    }

    [SecuritySafeCritical]
    internal static void CloseStream<T>(T stream, int check1, char check2)
      where T : Stream
    {
      stream.Close();
    }

    [SecuritySafeCritical]
    internal static int ReadStreamBytes<T>(T stream, byte[] buffer, int offset, int count, char check1, short check2)
      where T : Stream
    {
      // The result is the number of bytes actually read, which may be less than count and is zero
      // at the end of the stream, so callers must loop to fill the buffer.
      return stream.Read(buffer, offset, count);
    }

    [SecuritySafeCritical]
    internal static Assembly LoadAssemblyFromBytes(byte[] rawAssembly, byte[] rawSymbolStore, SecurityContextSource securityContextSource, char check1, int check2)
    {
      // The assembly is loaded from its raw image bytes, with rawSymbolStore supplying optional
      // debug symbols.
      return Assembly.Load(rawAssembly, rawSymbolStore, securityContextSource);
    }

    [SecuritySafeCritical]
    internal static string[] GetManifestResourceNames<T>(T assembly, int check1, char check2)
      where T : Assembly
    {
      return assembly.GetManifestResourceNames();
    }

    [SecuritySafeCritical]
    internal static string[] GetMailAttachmentNames<T>(T parameters, short check1, int check2)
      where T : SMTPParams
    {
      return parameters.Attachments;
    }

    [SecuritySafeCritical]
    internal static DateTime GetFileLastAccessTime<T>(T path, int check1, int check2)
      where T : class
    {
      // The double cast compiles for any reference type but succeeds at run time only when path
      // really is a string, otherwise it throws InvalidCastException.
      return File.GetLastAccessTime((string)(object)path);
    }

    [SecuritySafeCritical]
    internal static bool ReadBitFlag(ref BitVector32 vector, int mask, char check1, int check2)
    {
      // The int indexer is true only when every bit in mask is set, so mask 0b110 over data 0b100
      // gives false.
      return vector[mask];
    }

    [SecuritySafeCritical]
    internal static CuPrinterStatusMonitorServiceCDll.MessageData CreatePrintersMessage(object[] printersData, char check1, short check2)
    {
      return CuPrinterStatusMonitorServiceCDll.Pipes.CreateAnswer_PrintersData(printersData);
    }

    [SecuritySafeCritical]
    internal static CuPrinterStatusMonitorServiceCDll.MessageData CreateStatusMessage(uint value, short selector1, short selector2)
    {
      CuPrinterStatusMonitorServiceCDll.MessageData message;
      // The shorts are promoted to int before the XOR, so 58 and 0 give 58 - 58 = 0 and the status
      // bit mask reply, while 59 and 0 give 1 and the time notifications reply.
      switch ((selector1 ^ selector2) - 58)
      {
        case 0:
          message = CuPrinterStatusMonitorServiceCDll.Pipes.CreateAnswer_GetStatusBitMask(value);
          break;
        case 1:
          message = CuPrinterStatusMonitorServiceCDll.Pipes.CreateAnswer_GetTimeNotifications(value);
          break;
        default:
          message = null;
          break;
      }
      // Any other selector pair leaves message null; callers must handle a null reply.
      return message;
    }

    [SecuritySafeCritical]
    internal static int ReadBitSection(ref BitVector32 vector, BitVector32.Section section, int check1, char check2)
    {
      return vector[section];
    }

    [SecuritySafeCritical]
    internal static void WriteBitSection(ref BitVector32 vector, BitVector32.Section section, int value, int check1, int check2)
    {
      // BitVector32 is a struct, so the vector is passed by ref for this write to change the
      // caller's value rather than a copy.
      vector[section] = value;
    }

    [SecuritySafeCritical]
    internal static MethodBase GetFrameMethod<T>(T frame, int check1, int check2)
      where T : StackFrame
    {
      return frame.GetMethod();
    }

    [SecuritySafeCritical]
    internal static string GetExceptionMessage<T>(T exception, short check1, int check2)
      where T : Exception
    {
      return exception.Message;
    }

    [SecuritySafeCritical]
    internal static string GetMailSubject<T>(T message, int check1, char check2)
      where T : MailMessage
    {
      return message.Subject;
    }
  }
}
