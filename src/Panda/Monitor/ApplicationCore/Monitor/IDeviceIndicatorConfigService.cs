/*
 * Indicator configuration per device type: paged reads, bulk add and update, deletion by id, and a
 * sensor lookup with results grouped by device type.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IDeviceIndicatorConfigService
{
    Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize);
    Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs);
    Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs);
    Task DeleteDeviceIndicatorConfig(int id);
    /// <summary>
    /// Takes the device types as one string. Each IndicatorResult pairs a device type with its
    /// sensors.
    /// </summary>
    Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord);
}
