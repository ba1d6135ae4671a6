/*
 * Manages per-device-type monitoring configuration, theme names and business settings. The read
 * action turns a comma-separated device type string into a list before querying. The write actions
 * check for a device type or a non-empty list, then pass the data to the injected configuration
 * service, which does all storage.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 设备监控配置管理
    /// </summary>
    [SwaggerTag("设备监控配置管理")]
    [Panda.Web.APIGroup("Monitor")]
    public class MonitorConfigController : Panda.Web.BaseApiController
    {
        private readonly IDeviceMonitorConfigService _deviceMonitorConfigService;
        public MonitorConfigController(IDeviceMonitorConfigService deviceMonitorConfigService)
        {
            _deviceMonitorConfigService = deviceMonitorConfigService;
        }
        [HttpGet]
        public async Task<IEnumerable<DeviceMonitorConfig>> GetMonitorConf([Required] string deviceType, string theme, string user, bool showAll = true)
        {
            // deviceType is split on commas with no trimming, so "pump,valve" becomes two types
            // while "pump, valve" keeps a leading space on the second; showAll is true when the
            // caller leaves it out.
            return await _deviceMonitorConfigService.GetConfigsByDeviceTypeListAsync(deviceType.Split(','), theme, user, showAll);
        }

        [HttpPost]
        public async Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig)
        {
            // The null-conditional check rejects both a missing body and a config whose DeviceType
            // is null or empty.
            if(string.IsNullOrEmpty(deviceMonitorConfig?.DeviceType)){ throw new Exception("设备类型参数不能为空!"); }
            await _deviceMonitorConfigService.AddOrUpdateMonitorConf(deviceMonitorConfig);
        }

        [HttpGet]
        public async Task DeleteMonitorConf([Required] string deviceType, string type, string condition) {
            await _deviceMonitorConfigService.DeleteMonitorConf(deviceType,type,condition);
        }

        [HttpGet]
        public async Task<IEnumerable<string>> GetThemeConfigList([Required] string deviceType) {
            return await _deviceMonitorConfigService.GetThemeConfigList(deviceType);
        }

        [HttpGet]
        public async Task<List<BussinessConf>> GetBussinessConf(string product) { 
            return await _deviceMonitorConfigService.GetBussinessConf(product);
        }
        [HttpPost]
        public async Task<int> SaveBussinessConfList(List<BussinessConf> data) {
            // A null or empty list is rejected; otherwise the integer the service returns is sent
            // back as the response.
            if(data == null || data.Count <= 0){ throw new Exception($"未传入需要保存的数据!");}
            return await _deviceMonitorConfigService.SaveBussinessConfList(data);
        }
    }
}
