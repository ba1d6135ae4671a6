/*
 * Exposes source-water endpoints: dispatch scheme statistics and lists, source device details,
 * real-time flow reads and saves, and permit lookups. Each action forwards its arguments to the
 * injected source-water service. Only the scheme list action checks its own input, requiring at
 * least four display indicators before the service is called. The rest pass parameters through
 * unchanged, including the userID and userAccess pair that several actions forward.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace CityWater.Web.Controllers
{
    [SwaggerTag("原水管理")]
    [APIGroup("Monitor")]
    public class SourceWaterController: BaseApiController
    {
        /// <summary>
        /// Assigned only in the constructor and shared by every action.
        /// </summary>
        private ISourceWaterService _sourceWaterService;
        public SourceWaterController(ISourceWaterService sourceWaterService)
        {
            _sourceWaterService = sourceWaterService;
        }

        /// <summary>
        /// 调度方案统计
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deviceNum"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport([Required] string deviceType, [Required] string status, [Required]string field, [Required] string field1, [Required] string field2,  string deviceCode,int deviceNum, string dateFrom, string dateTo, int pageIndex, int pageSize,int userID,bool userAccess)
        {
            // field, field1 and field2 are forwarded in that order. When absent from the query,
            // deviceNum, the paging ints and the user parameters bind as 0 or false and are passed
            // on as such.
            return await _sourceWaterService.GetDeviceRegulationSchemeReport(deviceType, status, field, field1, field2, deviceCode, deviceNum, dateFrom, dateTo, pageIndex, pageSize, userID, userAccess);
        }

        /// <summary>
        /// 调度方案列表
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="status"></param>
        /// <param name="field"></param>
        /// <param name="targetName"></param>
        /// <param name="deviceCode"></param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="minFlow"></param>
        /// <param name="maxFlow"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList([Required] string deviceType, [Required] string status, [Required]string field, [Required] string targetName,string deviceCode,string dateFrom,string dateTo,string minFlow,string maxFlow,int pageIndex,int pageSize,int userID,bool userAccess)
        {
            // targetName is a comma list, and the service receives the split array rather than the
            // raw string.
            var targets = targetName.Split(',');
            // Fewer than four entries are rejected before any query. For example, "a,b,c" gives
            // three entries and throws, while five or more are passed on as they are.
            if (targets.Length < 4)
                throw new Exception($"展示指标参数不完善：{targetName}。");

            return await _sourceWaterService.GetDeviceRegulationSchemeList(deviceType, status, field, targets, deviceCode, dateFrom, dateTo, minFlow, maxFlow, pageIndex, pageSize,userID,userAccess);
        }

        [HttpGet]
        public async Task<SourceDeviceInfoModel> GetSourceDeviceInfo([Required] string deviceCode)
        {
            return await _sourceWaterService.GetSourceDeviceInfo(deviceCode);
        }


        [HttpGet]
        public async Task<FlowRealTimeResult> GetFlowRealTimeResult([FromQuery]FlowRealTimeParam param)
        {
            // The flow filters arrive as query-string properties of the parameter object.
            return await _sourceWaterService.GetFlowRealTimeResult(param);
        }

        [HttpGet]
        public async Task SaveFlowRealTimeData([FromQuery] SaveFlowRealTimeParam param)
        {
             // A write reached through GET. It returns no body, only the completion of the service
             // call.
             await _sourceWaterService.SaveFlowRealTimeData(param);
        }
        /// <summary>
        /// 获取取水许可证信息
        /// </summary>
        /// <param name="name"></param>
        /// <param name="waterWorksCode"></param>
        /// <param name="waterSourceCode"></param>
        /// <param name="year"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IEnumerable<SourcePermit>> GetPermit(string name, string waterWorksCode, string waterSourceCode,
            int year)
        {
            // All four filters are optional. A missing year binds as 0 and is forwarded as 0.
            return await _sourceWaterService.GetPermit(name, waterWorksCode, waterSourceCode, year);
        }

    }
}
