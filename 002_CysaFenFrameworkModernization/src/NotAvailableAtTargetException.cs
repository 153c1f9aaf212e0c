using System;

namespace CysaFen.Framework.Modernization
{
    /// <summary>
    /// A source element that cannot exist on the target page; the caller skips it.
    /// </summary>
    internal sealed class NotAvailableAtTargetException : Exception
    {
        internal NotAvailableAtTargetException(string message) : base(message)
        {
        }
    }
}
