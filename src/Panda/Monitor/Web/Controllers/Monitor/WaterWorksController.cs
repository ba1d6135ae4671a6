/*
 * Serves water plant monitoring: a water loss statistic computed from a query in the request body,
 * and a fixed-text action that touches no service, so any response shows the application is
 * handling requests.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 水厂监控
    /// </summary>
    [SwaggerTag("水厂监控")]
    [Panda.Web.APIGroup("Monitor")]
    public class WaterWorksController : Panda.Web.BaseApiController
    {
        /// <summary>
        /// Set once in the constructor and used only by the water loss action; the check action
        /// never touches it.
        /// </summary>
        private IWaterWorksService _worksService;
        public WaterWorksController(IWaterWorksService worksService)
        {
            _worksService = worksService;
        }
        [HttpPost]
        public async Task<WaterLoss> GetWaterLossStatic([FromBody] Q_WaterWorks q) {
            return await _worksService.GetWaterLossStatic(q);
        }

        /// <summary>
        /// 部署检测
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public string HelathCheck() { return "peng..."; }
    }
}
