/*
 * Adds device-type listing, quota (indicator) lookup and an attention toggle to DeviceService, and
 * defines IotDtConfigService, which lists device types flat or as a tree. Both type listings start
 * from VisibleDevices for the user and access flag. GetDeviceTypeList keeps only types that have
 * at least one such device. GetDeviceTypes keeps every name-matching type and can count those
 * devices per type.
 */
namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public async Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess) =>
        await _db.IotDeviceTypeConfig.Where(t => _db.VisibleDevices(userId, userAccess).Any(d => d.DeviceType == t.Name)).OrderBy(t => t.SortIndex).ToListAsync();

    // isCommonTag: only indicators that every point table of the type has
    public Task<List<NormInfo>> GetQutaList(string accountName, int addrSchemeID, bool flag, bool isCommonTag)
    {
        // An unexecuted query of the type's point-address rows, so it is composed into the quota
        // query below rather than loaded.
        var entries = _db.PointAddressEntry.Where(e => e.DeviceType == accountName);
        // Keeps quotas of Type "节能" or "经济". With isCommonTag, a quota survives only if, for every
        // entry row, that row's VersionID also has a row named like the quota. When the type has
        // no entries, All is true and this part drops nothing.
        return _db.Quotas<NormInfo>(accountName, addrSchemeID, flag).Where(q => (q.Type == "节能" || q.Type == "经济")
            && (!isCommonTag || entries.All(e => entries.Any(x => x.VersionID == e.VersionID && x.SensorName == q.Name)))).ToListAsync();
    }

    public async Task SetDeviceAttention(int userId, string deviceCode)
    {
        var s = new StationAttentionService(_db);
        // A false result from AddAttention leads to CancelAttention, so one call serves as both
        // add and remove.
        if (!await s.AddAttention(userId, deviceCode)) await s.CancelAttention(userId, deviceCode);
    }
}

public class IotDtConfigService(BaseDBContext db) : IIotDtConfigService
{
    public async Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userID, bool userAccess, bool IsShowCount, bool IsDeviceLegend)
    {
        var devices = db.VisibleDevices(userID, userAccess);
        // A null query matches every name. Icon and Count are filled only when their flags are
        // set. Count runs as a subquery over the visible devices.
        var list = await db.IotDeviceTypeConfig.Where(t => query == null || t.Name.Contains(query)).OrderBy(t => t.SortIndex)
            .Select(t => new DeviceType { ID = t.ID, Name = t.Name, ParentName = t.ParentName, SortIndex = t.SortIndex, Icon = IsDeviceLegend ? t.Icon : null,
                Count = IsShowCount ? devices.Count(d => d.DeviceType == t.Name) : null }).ToListAsync();
        if (!isTree) return list;
        // Every node gets a Children list, empty when nothing points to it. Because the same
        // objects are shared, grandchildren hang off the children.
        list.ForEach(t => t.Children = list.Where(c => c.ParentName == t.Name).ToList());
        // Roots are nodes whose ParentName matches no listed Name, so a child whose parent was
        // filtered out by query becomes a root. Example: A, and B with parent A, gives [A] with
        // A.Children=[B]; query "B" gives [B].
        return list.Where(t => !list.Any(p => p.Name == t.ParentName)).ToList();
    }
}
