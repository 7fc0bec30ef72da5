using Microsoft.Owin.StaticFiles.ContentTypes;

namespace Telvevan.FibroViewLite.WindowsService
{
    /// <summary>
    /// Serves the exam archives (.fibx, .fibx2).
    /// </summary>
    public class FibxContentTypeProvider : FileExtensionContentTypeProvider
    {
        public FibxContentTypeProvider()
        {
            Mappings[".fibx"] = "application/octet-stream";
            Mappings[".fibx2"] = "application/octet-stream";
        }
    }

    /// <summary>
    /// Serves the ClickOnce publish of the desktop client.
    /// </summary>
    public class ExtendedContentTypeProvider : FileExtensionContentTypeProvider
    {
        public ExtendedContentTypeProvider()
        {
            Mappings[".application"] = "application/x-ms-application";
            Mappings[".manifest"] = "application/x-ms-manifest";
            Mappings[".deploy"] = "application/octet-stream";
        }
    }
}
