/*
 * Builds device views for maps and lists from IDeviceService and IDeviceMonitorConfigService.
 * GetMapTipInfo collects every device type name, asks the config service for each type's sensor
 * fields, fetches real-time data for those fields, and groups the devices by type.
 * DeviceRealInfoNew fetches the rows with pageSize 0, computes totals over that list, and only
 * then pages it with the caller's pageIndex and pageSize. GetRunLogHistorys runs one report per
 * query.
 */
namespace Panda.Monitor.Infrastructure;

public class FenmeViaService(IDeviceService device, IDeviceMonitorConfigService monitorConfig) : IFenmeViaService
{
    public async Task<List<DeviceTypeInfo>> GetMapTipInfo(string theme, string user)
    {
        var types = (await device.GetDeviceTypeList(0, false)).Select(t => t.Name).ToArray();
        var fields = (await monitorConfig.GetConfigsByDeviceTypeListAsync(types, theme, user, false)).GroupBy(c => c.DeviceType)
            .Select(g => new AccountFieldParam { accountName = g.Key, fields = g.Select(c => c.SensorName).ToList() }).ToList();
        return (await device.DeviceRealInfo(new Q_DeviceRealInfo { accountFieldParams = fields })).List.GroupBy(d => d.DeviceType).Select(g => new DeviceTypeInfo { DeviceType = g.Key, Devices = g.ToList() }).ToList();
    }

    public async Task<ResultDevice> DeviceRealInfoNew(Q_DeviceRealInfo query)
    {
        var all = (await device.DeviceRealInfo(query.As<Q_DeviceRealInfo>().With(q => (q.userAccess, q.pageSize) = (true, 0)))).List;
        return new ResultDevice { Total = DeviceService.Stat<DeviceTotal>(all), Devices = all.ToPagedList(query.pageIndex, query.pageSize) };
    }

    public async Task<List<PagedList<EquipmentData>>> GetRunLogHistorys(List<Q_DeviceReport> querys)
    {
        var res = new List<PagedList<EquipmentData>>();
        // The reports are awaited one at a time, so the results keep the order of querys.
        foreach (var q in querys) res.Add(await device.EquipmentDataReport(q));
        return res;
    }
}
