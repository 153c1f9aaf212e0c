/*
 * Declares internal attribute types that the C# compiler looks up by full name, so readonly
 * structs, ref-like structs and nullable annotations can compile where the target framework lacks
 * these types.
 */
namespace Microsoft.CodeAnalysis
{
    internal sealed class EmbeddedAttribute : System.Attribute
    {
        public EmbeddedAttribute()
        {
        }
    }
}

namespace System.Runtime.CompilerServices
{
    internal sealed class IsReadOnlyAttribute : System.Attribute
    {
        public IsReadOnlyAttribute()
        {
        }
    }

    internal sealed class IsByRefLikeAttribute : System.Attribute
    {
        public IsByRefLikeAttribute()
        {
        }
    }

    // Required when upgrading to C# 9 targeting netstandard 2.0
    [AttributeUsage(
      AttributeTargets.Class
      | AttributeTargets.GenericParameter
      | AttributeTargets.Field
      | AttributeTargets.Event
      | AttributeTargets.Parameter
      | AttributeTargets.Property
      | AttributeTargets.ReturnValue,
      AllowMultiple = false,
      Inherited = false)]
    internal sealed partial class NullableAttribute : Attribute
    {
        public NullableAttribute(byte flag)
        {
            // A single flag is wrapped in a one-element array, so both constructors leave
            // NullableFlags as an array.
            NullableFlags = new byte[] { flag };
        }
        public NullableAttribute(byte[] flags)
        {
            // The caller's array is stored as given.
            NullableFlags = flags;
        }
    }
}
