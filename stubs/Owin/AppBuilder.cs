// Stand-in for OWIN/Katana: replaces Owin.IAppBuilder, the Use extension of Owin and SetDefaultSignInAsAuthenticationType of Microsoft.Owin.Security.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        IAppBuilder Use(object Middleware, params object[] Args);
    }

    internal class AppBuilder : IAppBuilder
    {
        internal readonly List<Func<IOwinContext, Func<Task>, Task>> Middlewares = new();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object Middleware, params object[] Args)
        {
            // Only this delegate shape is accepted, and anything else fails the cast; Katana also
            // takes middleware types and passes Args to them, while here Args is ignored.
            Middlewares.Add((Func<IOwinContext, Func<Task>, Task>)Middleware);
            return this;
        }
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use(this IAppBuilder App, Func<IOwinContext, Func<Task>, Task> Handler)
        {
            return App.Use((object)Handler);
        }
    }

    public static class AppBuilderSecurityExtensions
    {
        public static void SetDefaultSignInAsAuthenticationType(this IAppBuilder App, string AuthenticationType)
        {
            App.Properties["Microsoft.Owin.Security.Constants.DefaultSignInAsAuthenticationType"] = AuthenticationType;
        }
    }
}
