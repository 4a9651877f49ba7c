using HeyRed.Mime;

namespace ChatWpfLibrary.Domain.Util
{
    public static class MimeTypeMapper
    {
        private const string UNKNOWN_TYPE = "application/octet-stream";

        /// <summary>
        /// The MIME type of a file extension (".jpg", any case), null when it is unknown
        /// </summary>
        public static string GetMimeType(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }

            // MimeTypesMap answers application/octet-stream for an extension it does not know
            var type = MimeTypesMap.GetMimeType(extension);
            return type == UNKNOWN_TYPE ? null : type;
        }
    }
}
