using Autofac;
using DotLiquid;
using DotLiquid.Util;
using Telvevan.Core;
using Telvevan.Core.Acl.Models;
using Telvevan.Core.ApiService;
using Telvevan.FibroViewLite.Client.Models;

namespace Telvevan.FibroViewLite
{
    /// <summary>
    /// Implements IAuthenticationService with no members or dependencies of its own.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        public AuthenticationService()
        {
        }
    }
}
