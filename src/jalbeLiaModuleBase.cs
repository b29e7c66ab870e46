using System;
using DotNetNuke.Entities.Modules;
using System.Web;

namespace jalbeLia.API.DNN
{
    public class jalbeLiaModuleBase : PortalModuleBase
    {
        /// <summary>
        /// Each module load rebuilds the DI container and resets the global resolver once base
        /// initialisation has run.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            // Initialise our DI container, through our bootstrapper:
            Bootstrapper.Initialise();
        }
    }
}
