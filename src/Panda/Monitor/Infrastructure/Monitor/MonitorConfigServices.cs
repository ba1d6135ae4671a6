/*
 * Backs the configuration screens for monitor layouts, business settings, sensor types,
 * indicators, point addresses and station follows. Each service reads through the shared context
 * and writes through its Save and RemoveWhere helpers. Whether a row is inserted or updated
 * depends on whether the entity's key is set.
 */
namespace Panda.Monitor.Infrastructure;

public class DeviceMonitorConfigService(BaseDBContext db) : IDeviceMonitorConfigService
{
    /// <summary>
    /// Returns configs owned by the user plus shared ones whose User is null or empty; showAll also
    /// includes rows whose IsShow is false.
    /// </summary>
    public async Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypes, string theme, string user, bool showAll) =>
        await db.DeviceMonitorConfig.Where(c => deviceTypes.Contains(c.DeviceType) && c.Theme == theme && (showAll || c.IsShow)
            && (c.User == user || c.User == null || c.User == "")).OrderBy(c => c.SortIndex).ToListAsync();

    public Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig) => db.Save(deviceMonitorConfig);

    /// <summary>
    /// Type "user" matches condition against User; any other type matches it against Theme.
    /// </summary>
    public Task DeleteMonitorConf(string deviceType, string type, string condition) =>
        db.RemoveWhere(db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType && (type == "user" ? c.User : c.Theme) == condition));

    public async Task<IEnumerable<string>> GetThemeConfigList(string deviceType) =>
        await db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType).Select(c => c.Theme).Distinct().ToListAsync();

    public Task<List<BussinessConf>> GetBussinessConf(string product) => db.BussinessConf.Where(c => product == null || c.Product == product).ToListAsync();

    public Task<int> SaveBussinessConfList(List<BussinessConf> data) => db.Save([.. data]);

    /// <summary>
    /// A non-numeric addrSchemeID becomes version 0, which makes Quotas skip the point address
    /// filter.
    /// </summary>
    public async Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeID, bool flag) =>
        await db.Quotas<Quota>(accountName, int.TryParse(addrSchemeID, out var v) ? v : 0, flag).ToListAsync();
}

public class ScadaSensorTypeService(BaseDBContext db) : IScadaSensorTypeService
{
    public async Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id) => await db.ScadaSensorType.Where(t => id == null || t.ID == id).ToListAsync();
}

public class DeviceIndicatorConfigService(BaseDBContext db) : IDeviceIndicatorConfigService
{
    /// <summary>
    /// ThenBy ID breaks SortIndex ties so that page boundaries stay stable.
    /// </summary>
    public Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize) =>
        Task.FromResult(db.DeviceIndicatorConfig.Where(c => deviceType == null || c.DeviceType == deviceType).OrderBy(c => c.SortIndex).ThenBy(c => c.ID).ToPagedList(pageIndex, pageSize));

    /// <summary>
    /// Adding and updating share Save, and the key of each row decides whether it is inserted.
    /// </summary>
    public Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save([.. deviceIndicatorConfigs]);

    public Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save([.. deviceIndicatorConfigs]);

    public Task DeleteDeviceIndicatorConfig(int id) => db.RemoveWhere(db.DeviceIndicatorConfig.Where(c => c.ID == id));

    public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord)
    {
        var types = deviceTypes?.Split(',');
        // Grouping happens in memory after the sort, so each type's sensors keep their SortIndex
        // order. A null deviceTypes or keyWord leaves that filter off.
        return (await db.DeviceIndicatorConfig.Where(c => (types == null || types.Contains(c.DeviceType)) && (keyWord == null || c.Name.Contains(keyWord)))
            .OrderBy(c => c.SortIndex).ToListAsync()).GroupBy(c => c.DeviceType).Select(g => new IndicatorResult { DeviceType = g.Key, Sensors = g.ToList() }).ToList();
    }
}

public class PointAddressEntryService(BaseDBContext db) : IPointAddressEntryService
{
    public async Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId, int id, string deviceType) =>
        await Entries(versionId, id, deviceType, null);

    /// <summary>
    /// An unknown device code falls back to version 0.
    /// </summary>
    public async Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id) =>
        await Entries(db.PandaDevice.FirstOrDefault(d => d.Code == code)?.VersionID ?? 0, id, null, code);

    /// <summary>
    /// Each entry's unit comes from a subquery on the matching indicator config. DeviceCode is
    /// filled only when the method is called with a code.
    /// </summary>
    private async Task<List<PointAddressModel>> Entries(int versionId, int id, string deviceType, string code) =>
        (await db.PointAddressEntry.Where(e => e.VersionID == versionId && (id <= 0 || e.ID == id) && (deviceType == null || e.DeviceType == deviceType)).OrderBy(e => e.ID)
            .Select(e => new { e, Unit = db.DeviceIndicatorConfig.Where(c => c.DeviceType == e.DeviceType && c.Name == e.SensorName).Select(c => c.Unit).FirstOrDefault() })
            .ToListAsync()).Select(x => x.e.As<PointAddressModel>().With(m => (m.Unit, m.DeviceCode) = (x.Unit, code))).ToList();
}

public class StationAttentionService(BaseDBContext db) : IStationAttentionService
{
    /// <summary>
    /// Returns false without writing anything when the user already follows the device.
    /// </summary>
    public async Task<bool> AddAttention(int userId, string deviceCode) =>
        !await db.StationAttention.AnyAsync(a => a.UserID == userId && a.DeviceCode == deviceCode)
        && await db.Save(new StationAttention { UserID = userId, DeviceCode = deviceCode }) > 0;

    /// <summary>
    /// True only when at least one row was removed.
    /// </summary>
    public async Task<bool> CancelAttention(int userId, string deviceCode) =>
        await db.RemoveWhere(db.StationAttention.Where(a => a.UserID == userId && a.DeviceCode == deviceCode)) > 0;
}
