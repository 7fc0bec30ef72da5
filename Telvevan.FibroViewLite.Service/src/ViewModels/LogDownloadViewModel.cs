/*
 * Request model carrying one signature string for a log download.
 */
namespace Telvevan.FibroViewLite.ViewModels
{
    public class LogDownloadViewModel
    {
        public string signature { get; set; }
    }
}
