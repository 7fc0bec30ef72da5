using System;
using System.Collections.Generic;
using System.Linq;

namespace Telvevan.Core.Acl
{
    /// <summary>
    /// Features that a licence can grant.
    /// </summary>
    [Flags]
    public enum AclEnum
    {
        None = 0,
        Admin = 1
    }

    /// <summary>How a denied element is shown: hidden, disabled, or both.</summary>
    [Flags]
    public enum AclUsage
    {
        Visibility = 1,
        Enabled = 2,
        UseForAll = Visibility | Enabled,
    }

    /// <summary>Roles of the desktop's users, each allowed what the ones below it are.</summary>
    public enum RoleEnum
    {
        None = 0,
        Operator = 1,
        Administrator = 2,
        Service = 3,
    }

    public class AclChangedEventArgs : EventArgs
    {
    }

    public interface IAclManager
    {
        /// <summary>
        /// Raised when <see cref="ApplyAcl"/> has granted the features anew.
        /// </summary>
        event EventHandler<AclChangedEventArgs> AclChanged;

        /// <summary>
        /// Grants the features of the licensed modules; null grants none.
        /// </summary>
        void ApplyAcl(IEnumerable<string> licensedModules);

        bool CanAccess(AclEnum acl);
    }

    public class AclManager : IAclManager
    {
        private string[] _modules = new string[0];

        public event EventHandler<AclChangedEventArgs> AclChanged;

        public void ApplyAcl(IEnumerable<string> licensedModules)
        {
            _modules = licensedModules?.ToArray() ?? new string[0];
            AclChanged?.Invoke(this, new AclChangedEventArgs());
        }

        public bool CanAccess(AclEnum acl) => acl == AclEnum.None || _modules.Contains(acl.ToString(), StringComparer.OrdinalIgnoreCase);
    }
}
