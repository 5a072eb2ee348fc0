// Stand-in for OWIN/Katana: replaces Microsoft.Owin.Security.IAuthenticationManager; Windows sign-in becomes Basic credentials checked against the Active Directory stand-in.
using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Security.Principal;

namespace Microsoft.Owin.Security
{
    public interface IAuthenticationManager
    {
        ClaimsPrincipal User { get; }

        void Challenge(params string[] AuthenticationTypes);
    }

    internal class OwinAuthenticationManager : IAuthenticationManager
    {
        private readonly IOwinResponse Response;
        private readonly Lazy<ClaimsPrincipal> SignedIn;

        internal OwinAuthenticationManager(HttpListenerContext Context, IOwinResponse Response)
        {
            this.Response = Response;
            SignedIn = new Lazy<ClaimsPrincipal>(() => SignIn(Context.User?.Identity as HttpListenerBasicIdentity));
        }

        public ClaimsPrincipal User => SignedIn.Value;

        public void Challenge(params string[] AuthenticationTypes)
        {
            // AuthenticationTypes is ignored and a Basic 401 is written at once, whereas Katana
            // records the challenge for the authentication middleware to answer.
            Response.StatusCode = 401;
            Response.Headers.Append("WWW-Authenticate", "Basic realm=\"Priletra.update\"");
        }

        private static ClaimsPrincipal SignIn(HttpListenerBasicIdentity Identity)
        {
            if (Identity == null)
            {
                return null;
            }

            using var Directory = new PrincipalContext(ContextType.Domain);
            if (!Directory.ValidateCredentials(Identity.Name, Identity.Password))
            {
                return null;
            }

            var Roles = Principal.FindByIdentity(Directory, Identity.Name).GetGroups().SelectMany(Group => new[] { Group.Name, Group.Sid.Value });
            // The identity is labelled NTLM, although the credentials came from Basic
            // authentication.
            return new GenericPrincipal(new GenericIdentity(Identity.Name, "NTLM"), Roles.ToArray());
        }
    }
}
