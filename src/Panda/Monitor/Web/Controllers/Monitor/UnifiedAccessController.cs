/*
 * Serves the unified access dashboard: IoT device and platform totals, video service logs and
 * statistics, a performance snapshot, paged device receive logs and the options for filtering
 * them. Every action forwards to the injected unified access service. Most actions take a user id
 * and access flag, which are passed on as received.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 统一接入
    /// </summary>
    [SwaggerTag("统一接入")]
    [Panda.Web.APIGroup("UnifiedAccess")]
    public class UnifiedAccessController : Panda.Web.BaseApiController
    {
        private IUnifiedAccessService _service;
        public UnifiedAccessController(IUnifiedAccessService service)
        {
            _service = service;
        }

        [HttpGet]
        public async Task<IotDevices> GetIotDevieSum(int userID, bool userAccess)
        {
            return await _service.GetIotDevieSum(userID, userAccess);
        }

        [HttpGet]
        public async Task<PlatformSum> GetPlatformSum()
        {
            return await _service.GetPlatformSum();
        }

        [HttpGet]
        public async Task<List<VmsLog>> GetVmsList(int userID, bool userAccess)
        {
            return await _service.GetVmsList(userID, userAccess);
        }

        [HttpGet]
        public async Task<VmsDevices> GetVmsStatic(int userID, bool userAccess)
        {
            return await _service.GetVmsStatic(userID, userAccess);
        }

        /// <summary>
        /// The only synchronous action: the service returns its result directly, so nothing is
        /// awaited.
        /// </summary>
        [HttpGet]
        public PerformaceMonitor PerformanceMonitoring()
        {
            return _service.PerformanceMonitoring();
        }

        /// <summary>
        /// Both dates are nullable, so either end of the range can be left out; paging defaults to
        /// page 1 with 20 rows when not given.
        /// </summary>
        [HttpGet]
        public async Task<Common.PagedList<DeviceReceiveLog>> GetDeviceReciveLog(string type, string subclass, DateTime? dateFrom, DateTime? dateTo, string name, int userID, bool userAccess, int pageIndex = 1, int pageSize = 20)
        {
            return await _service.GetDeviceReciveLog(type, subclass, dateFrom, dateTo, name, userID, userAccess, pageIndex, pageSize);
        }

        /// <summary>
        /// 获取日志筛选条件选项
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<LogSelect>> GetLogSelect()
        {
            return await _service.GetLogSelect();
        }
    }
}
