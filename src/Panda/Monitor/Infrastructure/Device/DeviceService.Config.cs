namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public async Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess)
    {
        var types = _db.VisibleDevices(userId, userAccess).Select(d => d.DeviceType);
        return await _db.IotDeviceTypeConfig.Where(t => types.Contains(t.Name)).OrderBy(t => t.SortIndex).ToListAsync();
    }

    public async Task<List<NormInfo>> GetQutaList(string accountName, int addrSchemeID, bool flag, bool isCommonTag)
    {
        var entries = _db.PointAddressEntry.Where(e => e.DeviceType == accountName);
        var common = entries.GroupBy(e => e.SensorName).Where(g => g.Select(e => e.VersionID).Distinct().Count() == entries.Select(e => e.VersionID).Distinct().Count()).Select(g => g.Key);
        return await _db.Quotas<NormInfo>(accountName, addrSchemeID, flag)
            .Where(q => (q.Type == "节能" || q.Type == "经济") && (!isCommonTag || common.Contains(q.Name))).ToListAsync();
    }

    public async Task SetDeviceAttention(int userId, string deviceCode)
    {
        var s = new StationAttentionService(_db);
        if (!await s.AddAttention(userId, deviceCode)) await s.CancelAttention(userId, deviceCode);
    }
}

public class IotDtConfigService(BaseDBContext db) : IIotDtConfigService
{
    public async Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userID, bool userAccess, bool IsShowCount, bool IsDeviceLegend)
    {
        var counts = await db.VisibleDevices(userID, userAccess).GroupBy(d => d.DeviceType).Select(g => new { g.Key, N = g.Count() })
            .Where(g => IsShowCount && g.Key != null).ToDictionaryAsync(g => g.Key, g => (int?)g.N);
        var list = (await db.IotDeviceTypeConfig.Where(t => query == null || t.Name.Contains(query)).OrderBy(t => t.SortIndex).ToListAsync())
            .Select(t => new DeviceType { ID = t.ID, Name = t.Name, ParentName = t.ParentName, SortIndex = t.SortIndex,
                Icon = IsDeviceLegend ? t.Icon : null, Count = IsShowCount ? counts.GetValueOrDefault(t.Name) ?? 0 : null }).ToList();
        if (!isTree) return list;
        list.ForEach(t => t.Children = list.Where(c => c.ParentName == t.Name).ToList());
        return list.Where(t => !list.Any(p => p.Name == t.ParentName)).ToList();
    }
}
