/*
 * Lists the three activation states a view can show: not activated, activated, failed.
 */
using Telvevan.Core;
using Telvevan.FibroViewLite.Connectivity;
using Telvevan.Core.Acl;
using System.Windows;

namespace Telvevan.FibroViewLite.Desktop
{
    public enum ActivationViewStatus
    {
        NotActivated,
        Activated,
        FailToActivated,
    }
}
