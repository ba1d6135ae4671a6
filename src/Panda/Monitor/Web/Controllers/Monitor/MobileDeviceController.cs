/*
 * Backs mobile monitoring screens: a paged list of devices with live indicators, device status
 * counts, and paged regional alarm statistics. Each action takes a query object and returns
 * whatever the injected mobile device service produces, with no checks here.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 移动监控
    /// </summary>
    [SwaggerTag("移动监控")]
    [Panda.Web.APIGroup("MobileMonitor")]
    public class MobileDeviceController : Panda.Web.BaseApiController
    {
        private readonly IMobileDeviceService _deviceService;
        public MobileDeviceController(IMobileDeviceService deviceService) {
            _deviceService = deviceService;
        }
        [HttpPost]
        public async Task<Common.PagedList<IndicatorDevice>> RealIndicatorDevice(Q_RealIndicator query)
        {
            return await _deviceService.RealIndicatorDevice(query);
        }

        /// <summary>
        /// Returns a single totals object rather than a list, so unlike the other two actions it
        /// has no paging.
        /// </summary>
        [HttpPost]
        public async Task<DeviceTotal> DeviceStatusStatics(IndicatorStatusStatic search) {
            return await _deviceService.DeviceStatusStatics(search);
        }

        /// <summary>
        /// 查询区域报警统计（移动端）
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<Common.PagedList<AlarmStatic>> GetAlarmStatic(Q_AlarmStatic query) {
            return await _deviceService.GetAlarmStatic(query);
        }
    }
}
