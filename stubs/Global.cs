// Stand-in for the DNN host site: registers every module's routes at start, as DNN does, and puts the
// signed-in (or an anonymous) user into each request's Items["UserInfo"].
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using System.Web.Http;
using System.Web.Routing;
using DotNetNuke.Entities.Users;
using DotNetNuke.Web.Api;

namespace Stubs
{
    public class Global : HttpApplication, IMapRoute
    {
        protected void Application_Start()
        {
            foreach (Assembly assembly in BuildManager.GetReferencedAssemblies())
            {
                foreach (Type type in assembly.GetTypes().Where(t => typeof(IServiceRouteMapper).IsAssignableFrom(t) && t.IsClass))
                {
                    ((IServiceRouteMapper)Activator.CreateInstance(type)).RegisterRoutes(this);
                }
            }
        }

        public void MapHttpRoute(string moduleFolderName, string routeName, string url, string[] namespaces)
        {
            RouteTable.Routes.MapHttpRoute(moduleFolderName + "-" + routeName, "DesktopModules/" + moduleFolderName + "/API/" + url);
        }

        protected void Application_PostAuthenticateRequest()
        {
            HttpCookie token = Request.Cookies[UserController.TokenCookie];
            Context.Items["UserInfo"] = UserController.GetSignedInUser(token == null ? null : token.Value) ?? new UserInfo { UserID = -1 };
        }
    }
}
