/*
 * Serves pipe network pressure monitoring: real-time pressure data, bubble-chart statistics, and a
 * paged text list for mobile. The first two actions read their queries from the request body. All
 * three pass their queries to the injected pipe management service and return its result
 * unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 管网监控
    /// </summary>
    [SwaggerTag("管网监控")]
    [Panda.Web.APIGroup("Monitor")]
    public class PipeManageController : Panda.Web.BaseApiController
    {
        private readonly IPipeManageService _pipeManageService;
        public PipeManageController(IPipeManageService pipeManageService) {
            _pipeManageService = pipeManageService;
        }

        /// <summary>
        /// 获取压力设备实时监控数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<object> GetRealPressureInfo([FromBody] Q_Pressure query) {
            // The result is typed as object, so its shape is set entirely by the service.
            return await _pipeManageService.GetRealPressureInfo(query);
        }
        /// <summary>
        /// 获取压力设备实时监控统计气泡图数据
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<System.Collections.Generic.List<PressureStaticResult>> GetRealPressureStaticResult([FromBody] RealPressureParam query) {
            return await _pipeManageService.GetRealPressureStaticResult(query);
        }

        /// <summary>
        /// 压力实时监控统计（移动端文本列表数据）
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<Common.PagedList<PressureStaticM>> GetPressureStaticList(Q_PressureStatic q) {
            return await _pipeManageService.GetPressureStaticList(q); 
        }
    }
}
