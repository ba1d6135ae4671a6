/*
 * Reports leakage rates for a device type over a date range, both as a single total and as a
 * sorted, paged per-device breakdown. Both actions forward to the injected leakage service and add
 * nothing but defaults for which flow readings to use.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 漏损排行
    /// </summary>
    [SwaggerTag("漏损排行")]
    [Panda.Web.APIGroup("Monitor")]
    public class LeakageController : Panda.Web.BaseApiController
    {
        private readonly ILeakageService _leakageService;
        public LeakageController(ILeakageService leakageService)
        {
            _leakageService = leakageService;
        }
        /// <summary>
        /// When the caller omits them, the total-flow and instantaneous-flow names fall back to the
        /// outlet readings given as defaults. The per-device action uses the same defaults, so both
        /// figures rest on the same readings unless overridden.
        /// </summary>
        [HttpGet]
        public async Task<TotalLeakage> GetTotalLeakageRate([Required] string deviceType, [Required] string dateType, [Required] string dateFrom, [Required] string dateTo, int userID, bool userAccess, string queryInfo, string totalFlowName = "出水累计流量", string instanceFlowName = "出水瞬时流量")
        {
            return await _leakageService.GetTotalLeakageRate(deviceType, dateType, dateFrom, dateTo, userID, userAccess, queryInfo, totalFlowName, instanceFlowName);
        }

        /// <summary>
        /// Adds sort fields and page index and size to the total-rate parameters; sorting and
        /// paging are left to the service.
        /// </summary>
        [HttpGet]
        public async Task<Common.PagedList<LeakageData>> GetDeviceLeakageAnalysis([Required] string deviceType, [Required] string dateType, [Required] string dateFrom, [Required] string dateTo, int userID, bool userAccess, string queryInfo, string sortFields, int pageIndex, int pageSize, string totalFlowName = "出水累计流量", string instanceFlowName = "出水瞬时流量")
        {
            return await _leakageService.GetDeviceLeakageAnalysis(deviceType, dateType, dateFrom, dateTo, userID, userAccess, queryInfo, sortFields, pageIndex, pageSize, totalFlowName, instanceFlowName);
        }
    }
}
