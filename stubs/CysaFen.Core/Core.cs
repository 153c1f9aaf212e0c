// Replacement for CysaFen.Core (outside code by the same maker, not served by the registry): the
// editor kind, inline-image options and service errors that the modernization library uses.
namespace CysaFen.Core
{
    public enum EditorType
    {
        /// <summary>The older rich-text editor, which has no inline images.</summary>
        Rte,
        CK5
    }

    public enum PageImageAlignment
    {
        Left,
        Center,
        Right
    }

    public sealed class PageImageOptions
    {
        public int? Width { get; set; }
        public int? Height { get; set; }
        public int? WidthPercentage { get; set; }
        public PageImageAlignment Alignment { get; set; }
    }

    /// <summary>A request to the SharePoint service failed; Error says how.</summary>
    public class ServiceException : Exception
    {
        public ServiceException(ServiceError error) : base(error.Message) => Error = error;

        public ServiceError Error { get; }
    }

    public class ServiceError
    {
        public ServiceError(int httpResponseCode, string message)
        {
            HttpResponseCode = httpResponseCode;
            Message = message;
        }

        public int HttpResponseCode { get; }
        public string Message { get; }
    }
}

namespace CysaFen.Core.Services
{
    /// <summary>
    /// The maker's service layer: the modernization library imports this namespace but calls
    /// nothing in it, so this declaration only makes the namespace exist.
    /// </summary>
    internal static class ServicesNamespace
    {
    }
}
