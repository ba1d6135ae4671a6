/*
 * Serves one GET action that passes chart query parameters straight to the injected BI service and
 * returns the MinDatas result that service builds.
 */
using Panda.Web;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using Panda.Common;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// BI接口
    /// </summary>
    [SwaggerTag("BI")]
    [APIGroup("Monitor")]
    public class BIController : BaseApiController
    {
        private readonly IBIService _bIService;

        public BIController(IBIService bIService)
        {
            _bIService = bIService;
        }

        /// <summary>
        /// 泥石库监测图表接口
        /// </summary>
        /// <param name="deviceType">设备类型</param>
        /// <param name="sensorName">传感器名称</param>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<MinDatas> GetNigitMinDatas([Required]string deviceType, [Required]string sensorName, [Required]DateTime dateFrom, [Required]DateTime dateTo, int userID, bool userAccess)
        {
            // Only userID and userAccess lack the Required marker, so when they are absent from
            // the query string they bind to 0 and false. All six values reach the service
            // unchanged, with no range or date-order check here.
            return await _bIService.GetNigitMinDatas(deviceType, sensorName, dateFrom, dateTo, userID, userAccess);
        }

    }
}
