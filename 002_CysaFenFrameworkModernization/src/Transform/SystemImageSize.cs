using System;
using System.IO;
using System.Net.Http;

namespace CysaFen.Framework.Modernization.Transform
{
    /// <summary>
    /// The default natural-size lookup for SharePoint system images (/_layouts/images/ icons),
    /// which SharePoint serves as static PNG or GIF files.
    /// </summary>
    internal static class SystemImageSize
    {
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

        /// <summary>
        /// Fetches the image and reads its width and height from the PNG or GIF header. A failed
        /// fetch throws HttpRequestException and any other format InvalidDataException, both of
        /// which the transformator reports as a warning, keeping the image as it was.
        /// </summary>
        internal static (int Width, int Height) Get(Uri imageUrl)
        {
            var bytes = Http.GetByteArrayAsync(imageUrl).GetAwaiter().GetResult();
            if (bytes.Length >= 24 && bytes[0] == 0x89 && bytes[1] == 'P' && bytes[2] == 'N' && bytes[3] == 'G')
            {
                // PNG: the IHDR chunk, always first, holds width and height as big-endian integers.
                return (BigEndian(bytes, 16), BigEndian(bytes, 20));
            }
            if (bytes.Length >= 10 && bytes[0] == 'G' && bytes[1] == 'I' && bytes[2] == 'F')
            {
                // GIF: the logical screen size follows the six-byte signature, little-endian.
                return (bytes[6] | bytes[7] << 8, bytes[8] | bytes[9] << 8);
            }
            throw new InvalidDataException("The system image is neither a PNG nor a GIF image.");
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }
    }
}
