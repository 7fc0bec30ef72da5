/*
 * Declares a report viewer settings type that has no members.
 */
namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class ReportViewerSetting
    {
    }
}
