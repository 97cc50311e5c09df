using System;

namespace DeepSeaObfuscator
{
    /// <summary>
    /// Marks an assembly as obfuscated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    internal sealed class ObfuscateAssemblyAttribute : Attribute
    {
    }

    /// <summary>
    /// The obfuscator's decoders of the strings and resources that the code hides. By the owner's
    /// rule they decode nothing: each returns an empty string, and the resolver registers nothing.
    /// </summary>
    internal sealed partial class ObfuscationAttribute : Attribute
    {
        internal sealed partial class FeatureSet
        {
            internal static string DecodeString(int index, Type type, int key)
            {
                return string.Empty;
            }
        }

        internal sealed partial class AssemblyHelper
        {
            internal static string DecodeString(int index, int key, int length)
            {
                return string.Empty;
            }
        }

        internal sealed partial class ConfigurationHelper
        {
            internal static string DecodeString(object source, int index, char key, int check)
            {
                return string.Empty;
            }

            internal static string DecodeString2(object source, int index, char key, int check)
            {
                return string.Empty;
            }

            internal static void RegisterResourceResolver()
            {
            }
        }
    }
}
