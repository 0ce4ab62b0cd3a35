/*
 * Redirects the service root to the Swagger UI and keeps an IDynamicEval obtained through
 * dependency injection.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Volo.Abp.AspNetCore.Mvc;
using IxvoLio.Abp.LowCode;
namespace IxvoLio.LowCodeService.Controllers
{
    public class HomeController : AbpController
    {
        private IDynamicEval _dynamicEval;
        public HomeController(IDynamicEval dynamicEval)
        {
            _dynamicEval = dynamicEval;
        }
        /// <summary>
        /// The leading tilde resolves the redirect against the application's base path rather than
        /// the host root.
        /// </summary>
        public async Task<ActionResult> Index()
        {
            // The home page sends callers to the Swagger UI.
            return Redirect("~/swagger");
        }
    }
}
