/*
 * Registers one Web API route under the repo module folder, mapping {controller}/{action} to
 * controllers in jalbeLia.API.DNN.Controllers.
 */
using DotNetNuke.Web.Api;

namespace jalbeLia.API.DNN
{
    public class RouteMapper : IServiceRouteMapper
    {
        #region IServiceRouteMapper Members

        public void RegisterRoutes(IMapRoute mapRouteManager)
        {
            mapRouteManager.MapHttpRoute("repo", "default", "{controller}/{action}", new[] { "jalbeLia.API.DNN.Controllers" });
        }

        #endregion
    }
}
