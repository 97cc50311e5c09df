/*
 * Static pass-through wrappers: every method body forwards to exactly one library member or
 * operator (string concatenation, assembly comparison, registry and WMI reads, process and module
 * data, stream writes, cryptographic keys, GC handles and byte decoding) and returns its result
 * unchanged. The trailing short, char and int parameters are never read, so callers may pass any
 * values. No method keeps state or checks its arguments, so every exception from the wrapped
 * member reaches the caller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using Microsoft.Win32;

#pragma warning disable 1591

namespace DeepSeaObfuscator
{
      internal sealed partial class ObfuscationAttribute : System.Attribute
      {
        internal sealed partial class AssemblyHelper
        {
            [System.Security.SecuritySafeCritical]
            internal static string ConcatToString<T0, T1, T2>(T2 first, T1 second, T0 third, short dummy1, char dummy2)
            {
                // A null argument becomes empty text. The result is in first, second, third order.
                return string.Concat(first, second, third);
            }

            /// <summary>
            /// RequestingAssembly can be null when the runtime cannot tell which assembly made the
            /// request, so callers must handle a null result.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static Assembly GetRequestingAssembly<T0>(T0 args, int dummy1, int dummy2) where T0 : ResolveEventArgs
            {
                return args.RequestingAssembly;
            }

            [System.Security.SecuritySafeCritical]
            internal static bool AreAssembliesDifferent<T0, T1>(T0 first, T1 second, int dummy1, char dummy2) where T0 : Assembly where T1 : Assembly
            {
                // The comparison uses Assembly's overloaded != operator.
                return first != second;
            }

            [System.Security.SecuritySafeCritical]
            internal static string ToStringSafe<T0>(T0 value, int dummy1, char dummy2)
            {
                // A null reference-type value throws NullReferenceException.
                return value.ToString();
            }

            [System.Security.SecuritySafeCritical]
            internal static ConnectionOptions GetConnectionOptions<T0>(T0 scope, int dummy1, int dummy2) where T0 : ManagementScope
            {
                return scope.Options;
            }

            /// <summary>
            /// The casts through object throw InvalidCastException if keyName or valueName is not a
            /// string, though null passes through. Registry.GetValue returns null if the key is
            /// missing and defaultValue if only the value name is missing.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static object GetRegistryValue<T0, T1, T2>(T2 keyName, T0 valueName, T1 defaultValue, char dummy1, short dummy2) where T0 : class where T2 : class
            {
                return Registry.GetValue((string)(object)keyName, (string)(object)valueName, defaultValue);
            }

            /// <summary>
            /// The query runs when this is called, not when the searcher is built. The returned
            /// collection is disposable and left to the caller to dispose.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static ManagementObjectCollection GetManagementObjects<T0>(T0 searcher, short dummy1, short dummy2) where T0 : ManagementObjectSearcher
            {
                return searcher.Get();
            }

            /// <summary>
            /// The returned Process is disposable and left to the caller to release.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static Process GetCurrentProcess(short dummy1, short dummy2)
            {
                return Process.GetCurrentProcess();
            }

            /// <summary>
            /// True means the event was signalled and waiting threads may be released.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static bool SetEvent<T0>(T0 handle, int dummy1, int dummy2) where T0 : EventWaitHandle
            {
                return handle.Set();
            }

            [System.Security.SecuritySafeCritical]
            internal static void StopTimer<T0>(T0 timer, short dummy1, int dummy2) where T0 : System.Timers.Timer
            {
                timer.Stop();
            }

            [System.Security.SecuritySafeCritical]
            internal static void DisposeStream<T0>(T0 stream, short dummy1, int dummy2) where T0 : Stream
            {
                stream.Dispose();
            }

            /// <summary>
            /// BaseAddress is the address at which the module was loaded into the process's memory.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static IntPtr GetBaseAddress<T0>(T0 module, char dummy1, short dummy2) where T0 : ProcessModule
            {
                return module.BaseAddress;
            }

            /// <summary>
            /// Reading Key before any key has been set makes the algorithm generate a random key.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static byte[] GetKey<T0>(T0 algorithm, int dummy1, int dummy2) where T0 : SymmetricAlgorithm
            {
                return algorithm.Key;
            }

            /// <summary>
            /// Throws if offset plus count runs past the end of buffer.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static void WriteBytes<T0>(T0 stream, byte[] buffer, int offset, int count, short dummy1, char dummy2) where T0 : Stream
            {
                stream.Write(buffer, offset, count);
            }

            /// <summary>
            /// FullName can be null, for example for a generic type parameter.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static string GetTypeFullName<T0>(T0 type, char dummy1, char dummy2) where T0 : Type
            {
                return type.FullName;
            }

            /// <summary>
            /// Taking the handle by ref frees the caller's own variable, so its IsAllocated turns
            /// false afterwards; freeing the same handle twice throws.
            /// </summary>
            [System.Security.SecuritySafeCritical]
            internal static void FreeHandle(ref GCHandle handle, short dummy1, short dummy2)
            {
                handle.Free();
            }

            [System.Security.SecuritySafeCritical]
            internal static int ReadInt32(byte[] data, int offset, short dummy1, short dummy2)
            {
                return BitConverter.ToInt32(data, offset);
            }
        }
      }
}
