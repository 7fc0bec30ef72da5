/*
 * Implements the authentication service interface with nothing but an empty parameterless
 * constructor and no state.
 */
using Autofac;
using DotLiquid;
using DotLiquid.Util;
using Telvevan.Core;
using Telvevan.Core.ApiService;

namespace Telvevan.FibroViewLite
{
    public class AuthenticationService : IAuthenticationService
    {
        public AuthenticationService()
        {
        }
    }
}
