/*
 * Manages sensor types and per-device-type indicator configuration through two injected services.
 * One answers sensor type lookups. The other handles indicator listing, search, and batch add,
 * update and delete. The write actions check their input before calling the service, so an empty
 * batch or a non-positive id never reaches it; reads pass through unchanged.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 指标管理
    /// </summary>
    [SwaggerTag("指标管理")]
    [Panda.Web.APIGroup("Monitor")]
    public class SensorController : Panda.Web.BaseApiController
    {
        private IScadaSensorTypeService _scadaSensorTypeService;
        /// <summary>
        /// Backs every action except the sensor type lookup.
        /// </summary>
        private IDeviceIndicatorConfigService _deviceIndicatorConfigService;
        public SensorController(IScadaSensorTypeService scadaSensorTypeService, IDeviceIndicatorConfigService deviceIndicatorConfigService) {
            _scadaSensorTypeService = scadaSensorTypeService;
            _deviceIndicatorConfigService = deviceIndicatorConfigService;
        }

        /// <summary>
        /// id is nullable with a null default, so omitting it passes null to the service rather
        /// than 0.
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<ScadaSensorType>> GetSensorType(int? id = default)
        {
            return await _scadaSensorTypeService.GetSensorTypeListAsync(id);
        }

        /// <summary>
        /// 查询指标类型列表
        /// </summary>
        /// <param name="deviceType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<Common.PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigList(string deviceType, int pageIndex, int pageSize) { 
            return await _deviceIndicatorConfigService.GetDeviceIndicatorConfigs(deviceType, pageIndex, pageSize);
        }

        /// <summary>
        /// 指标管理  新增
        /// </summary>
        /// <param name="deviceIndicatorConfigs"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task AddDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) {

            // A batch add needs at least one item; a null or empty list throws before the service
            // is called.
            if (deviceIndicatorConfigs == null || !deviceIndicatorConfigs.Any()){ throw new Exception("参数deviceIndicatorConfigs无效！");}
            await _deviceIndicatorConfigService.AddRangeDeviceIndicatorConfig(deviceIndicatorConfigs);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="deviceIndicatorConfigs"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task UpdateDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) {

            // Same rule as add: an update batch must hold at least one item.
            if (deviceIndicatorConfigs == null || !deviceIndicatorConfigs.Any()) { throw new Exception("参数deviceIndicatorConfigs无效！"); }
            await _deviceIndicatorConfigService.UpdateRangeDeviceIndicatorConfig(deviceIndicatorConfigs);
        }

        /// <summary>
        /// 删除 
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task DeleteDeviceIndicatorConfig(int id)
        {
            // Only positive ids are deleted; 0 or a negative id throws.
            if (id <= 0) { throw new Exception("参数id无效！"); }
            await _deviceIndicatorConfigService.DeleteDeviceIndicatorConfig(id);
        }

        /// <summary>
        /// 搜索设备指标配置
        /// </summary>
        /// <param name="deviceTypes"></param>
        /// <param name="keyWord"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord) {
            // deviceTypes is handed on as one string, so any splitting into several types is done
            // by the service.
            return await _deviceIndicatorConfigService.GetDeviceSensors(deviceTypes,keyWord);
        }
    }
}
