/*
 * Exposes two POST endpoints that take a JSON body and pass it unchanged to the injected
 * across-table service. Each endpoint returns what that service produces: a list of per-device
 * status summaries, or a string from the export call. The controller has no logic of its own
 * beyond awaiting the service.
 */
using Panda.Web;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using Panda.Common;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 应用通用接口
    /// </summary>
    [SwaggerTag("应用通用接口")]
    [APIGroup("Monitor")]
    public class AcrossTableController : BaseApiController
    {
        /// <summary>
        /// Set once by the constructor through dependency injection and shared by both actions.
        /// </summary>
        private readonly IAcrossTableService _acrossTableService;

        public AcrossTableController(IAcrossTableService acrossTableService)
        {
            _acrossTableService = acrossTableService;
        }
             
        /// <summary>
        /// 设备报警状态统计分析/统计跨设备类型的设备监测值超限情况
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<DeviceSumStatus>> DevicesStatisAnalysis([FromBody] Q_DevicesStatisAnalysis query)
        {
            return await _acrossTableService.DevicesStatisAnalysis(query);
        }

        /// <summary>
        /// 导出excel
        /// </summary>
        /// <param name="paramData"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> ExportDeviceRealInfo([FromBody] AccountFieldParamData paramData)
        {
            // The string result is returned as it comes; no file stream is built here, unlike the
            // export in the device-access controller.
            return await _acrossTableService.ExportDeviceRealInfo(paramData);
        }
    }
}
