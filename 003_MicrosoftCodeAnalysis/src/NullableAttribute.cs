namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// The other half of the NullableAttribute declared in CompatibilityExtensions.cs: the flags its
    /// constructors store, one for each position of the annotated type (0 oblivious, 1 not
    /// annotated, 2 annotated).
    /// </summary>
    internal sealed partial class NullableAttribute
    {
        public readonly byte[] NullableFlags;
    }
}
