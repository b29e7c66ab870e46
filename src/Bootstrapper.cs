/*
 * Builds a Unity container that maps IDataRepository to DataRepository and installs it as Web
 * API's global dependency resolver, so controllers such as DataController receive their repository
 * through constructor injection once Initialise has run.
 */
using jalbeLia.API.Contracts;
using jalbeLia.API.Repositories;
using Unity;
using System.Web;
using System.Web.Http;
using Unity.WebApi;

namespace jalbeLia.API.DNN
{
    public static class Bootstrapper
    {
        public static void Initialise()
        {
            IUnityContainer container = BuildUnityContainer();

            GlobalConfiguration.Configuration.DependencyResolver =
                new UnityDependencyResolver(container);
        }

        private static IUnityContainer BuildUnityContainer()
        {
            var container = new UnityContainer();

            container.RegisterType<IDataRepository, DataRepository>();

            return container;
        }
    }
}
