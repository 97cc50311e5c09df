/*
 * Static generic helpers that each forward to one framework or SMTPParams member and return its
 * result; the trailing numeric and char arguments are never read.
 */
using System;
using System.Security;
namespace DeepSeaObfuscator
{
  internal sealed partial class ObfuscationAttribute : System.Attribute
  {
    internal sealed partial class ConfigurationHelper
    {
      /// <summary>
      /// Returns the algorithm's decryptor for the given key and IV; seed and salt are ignored.
      /// </summary>
      [SecuritySafeCritical]
      internal static System.Security.Cryptography.ICryptoTransform CreateDecryptorTransform<T0>(T0 algorithm, byte[] key, byte[] iv, short seed, int salt)
         where T0 : System.Security.Cryptography.SymmetricAlgorithm
      {
        return algorithm.CreateDecryptor(key, iv);
      }
      
      /// <summary>
      /// The name is cast with as, so a non-string argument reaches CreateSpecificCulture as null.
      /// </summary>
      [SecuritySafeCritical]
      internal static System.Globalization.CultureInfo GetSpecificCulture<T0>(T0 name, char first, char second)
         where T0 : class
      {
        return System.Globalization.CultureInfo.CreateSpecificCulture(name as string);
      }
      
      /// <summary>
      /// Null elements join as empty, so {"a", null, "b"} gives "ab".
      /// </summary>
      [SecuritySafeCritical]
      internal static string JoinParts(string[] parts, int seed, char key)
      {
        return string.Concat(parts);
      }
      
      [SecuritySafeCritical]
      internal static void SetCanShutdown<T0>(T0 service, bool canShutdown, short seed, char key)
         where T0 : System.ServiceProcess.ServiceBase
      {
        service.CanShutdown = canShutdown;
      }
      
      /// <summary>
      /// Assigns the port unchanged, with no range check here.
      /// </summary>
      [SecuritySafeCritical]
      internal static void SetServerPort<T0>(T0 parameters, int port, char first, char second)
         where T0 : CuPrinterStatusMonitorServiceCDll.SMTPParams
      {
        parameters.ServerPort = port;
      }
      
      /// <summary>
      /// A non-string message becomes null, and WriteLine then writes only a line terminator.
      /// </summary>
      [SecuritySafeCritical]
      internal static void WriteMessage<T0, T1>(T0 writer, T1 message, int seed, short key)
         where T0 : System.IO.TextWriter
         where T1 : class
      {
        writer.WriteLine(message as string);
      }
      
      [SecuritySafeCritical]
      internal static void SetEnableSsl<T0>(T0 parameters, bool enableSsl, short seed, char key)
         where T0 : CuPrinterStatusMonitorServiceCDll.SMTPParams
      {
        parameters.EnableSSL = enableSsl;
      }
      
      /// <summary>
      /// Here the SMTPParams value is T1 and the username is T0; a non-string username is stored as
      /// null.
      /// </summary>
      [SecuritySafeCritical]
      internal static void SetCredentialUsername<T0, T1>(T1 parameters, T0 username, int seed, int key)
         where T0 : class
         where T1 : CuPrinterStatusMonitorServiceCDll.SMTPParams
      {
        parameters.CredentialUsername = username as string;
      }
    }
  }
}
