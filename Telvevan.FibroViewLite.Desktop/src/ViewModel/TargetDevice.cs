/*
 * Carries only a settable device name and no other state.
 */
namespace Telvevan.FibroViewLite.Desktop.ViewModel
{
    public class TargetDevice
    {
        public string Name { get; set; }
    }
}
