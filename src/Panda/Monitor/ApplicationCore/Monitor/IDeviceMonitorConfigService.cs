/*
 * Monitor display configuration by device type, theme and user, plus business settings per product
 * stored as name and value pairs.
 */
namespace Panda.Monitor.ApplicationCore;

public partial interface IDeviceMonitorConfigService
{
    Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypes, string theme, string user, bool showAll);
    Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig);
    /// <summary>
    /// Deletes by device type, type and condition strings rather than by id.
    /// </summary>
    Task DeleteMonitorConf(string deviceType, string type, string condition);
    Task<IEnumerable<string>> GetThemeConfigList(string deviceType);
    Task<List<BussinessConf>> GetBussinessConf(string product);
    Task<int> SaveBussinessConfList(List<BussinessConf> data);
}
