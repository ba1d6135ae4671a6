namespace Panda.Monitor.Infrastructure;

public class DeviceMonitorConfigService(BaseDBContext db) : IDeviceMonitorConfigService
{
    public async Task<IEnumerable<DeviceMonitorConfig>> GetConfigsByDeviceTypeListAsync(string[] deviceTypes, string theme, string user, bool showAll) =>
        await db.DeviceMonitorConfig.Where(c => deviceTypes.Contains(c.DeviceType) && c.Theme == theme && (showAll || c.IsShow)
            && (c.User == user || c.User == null || c.User == "")).OrderBy(c => c.SortIndex).ToListAsync();

    public async Task AddOrUpdateMonitorConf(DeviceMonitorConfig deviceMonitorConfig) => await db.Save(deviceMonitorConfig);

    public async Task DeleteMonitorConf(string deviceType, string type, string condition) =>
        await db.RemoveWhere(db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType && (type == "user" ? c.User : c.Theme) == condition));

    public async Task<IEnumerable<string>> GetThemeConfigList(string deviceType) =>
        await db.DeviceMonitorConfig.Where(c => c.DeviceType == deviceType).Select(c => c.Theme).Distinct().ToListAsync();

    public async Task<List<BussinessConf>> GetBussinessConf(string product) =>
        await db.BussinessConf.Where(c => string.IsNullOrEmpty(product) || c.Product == product).ToListAsync();

    public async Task<int> SaveBussinessConfList(List<BussinessConf> data) => await db.Save(data.ToArray());

    public async Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeID, bool flag) =>
        await db.Quotas<Quota>(accountName, int.TryParse(addrSchemeID, out var v) ? v : 0, flag).ToListAsync();
}

public class ScadaSensorTypeService(BaseDBContext db) : IScadaSensorTypeService
{
    public async Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id) =>
        await db.ScadaSensorType.Where(t => id == null || t.ID == id).ToListAsync();
}

public class DeviceIndicatorConfigService(BaseDBContext db) : IDeviceIndicatorConfigService
{
    public Task<PagedList<DeviceIndicatorConfig>> GetDeviceIndicatorConfigs(string deviceType, int pageIndex, int pageSize) =>
        Task.FromResult(db.DeviceIndicatorConfig.Where(c => string.IsNullOrEmpty(deviceType) || c.DeviceType == deviceType)
            .OrderBy(c => c.SortIndex).ThenBy(c => c.ID).ToPagedList(pageIndex, pageSize));

    public Task AddRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save(deviceIndicatorConfigs.ToArray());

    public Task UpdateRangeDeviceIndicatorConfig(List<DeviceIndicatorConfig> deviceIndicatorConfigs) => db.Save(deviceIndicatorConfigs.ToArray());

    public Task DeleteDeviceIndicatorConfig(int id) => db.RemoveWhere(db.DeviceIndicatorConfig.Where(c => c.ID == id));

    public async Task<List<IndicatorResult>> GetDeviceSensors(string deviceTypes, string keyWord)
    {
        var types = deviceTypes?.Split(',');
        var rows = await db.DeviceIndicatorConfig.Where(c => (types == null || types.Contains(c.DeviceType))
            && (keyWord == null || c.Name.Contains(keyWord))).OrderBy(c => c.SortIndex).ToListAsync();
        return rows.GroupBy(c => c.DeviceType).Select(g => new IndicatorResult { DeviceType = g.Key, Sensors = g.ToList() }).ToList();
    }
}

public class PointAddressEntryService(BaseDBContext db) : IPointAddressEntryService
{
    public async Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId, int id, string deviceType) =>
        await Entries<PointAddressEntryModel>(versionId, id, deviceType).ToListAsync();

    public async Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id)
    {
        var versionID = await db.PandaDevice.Where(d => d.Code == code).Select(d => d.VersionID).FirstOrDefaultAsync();
        var list = await Entries<PointAddressModel>(versionID ?? 0, id, null).ToListAsync();
        list.ForEach(e => e.DeviceCode = code);
        return list;
    }

    private IQueryable<T> Entries<T>(int versionId, int id, string deviceType) where T : PointAddressEntryModel, new() =>
        from e in db.PointAddressEntry
        where e.VersionID == versionId && (id <= 0 || e.ID == id) && (deviceType == null || e.DeviceType == deviceType)
        join c in db.DeviceIndicatorConfig on new { e.DeviceType, Name = e.SensorName } equals new { c.DeviceType, c.Name } into cs
        from c in cs.DefaultIfEmpty()
        orderby e.ID
        select new T { ID = e.ID, VersionID = e.VersionID, DeviceType = e.DeviceType, SensorName = e.SensorName, TagName = e.TagName,
            Address = e.Address, DataType = e.DataType, Unit = c.Unit };
}

public class StationAttentionService(BaseDBContext db) : IStationAttentionService
{
    public async Task<bool> AddAttention(int userId, string deviceCode) =>
        !await db.StationAttention.AnyAsync(a => a.UserID == userId && a.DeviceCode == deviceCode)
        && await db.Save(new StationAttention { UserID = userId, DeviceCode = deviceCode }) > 0;

    public async Task<bool> CancelAttention(int userId, string deviceCode) =>
        await db.RemoveWhere(db.StationAttention.Where(a => a.UserID == userId && a.DeviceCode == deviceCode)) > 0;
}
