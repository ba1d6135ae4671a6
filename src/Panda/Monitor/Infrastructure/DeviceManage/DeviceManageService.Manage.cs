/*
 * Maintains the PandaDevice ledger: adding or updating a device, paging and exporting lists with
 * chosen fields, importing Excel rows, finding and fixing empty or duplicate values, counting
 * field values and registering unconfigured device types. Writes go through Row, which returns the
 * tracked device with a code or adds a new one, so saves create or update by code. Field names
 * from callers are resolved through DeviceFields reflection.
 */
using System.Reflection;
using MiniExcelLibs;
using static Panda.Monitor.Infrastructure.HistoryData;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceManageService
{
    public async Task<string> AddOrUpdatePandaDevice(DeviceParam model)
    {
        // Returns a message instead of throwing when code, name or type is blank.
        if (new[] { model.Code, model.Name, model.DeviceType }.Any(string.IsNullOrWhiteSpace)) return "设备编码、名称和类型不能为空";
        var row = await Row(model.Code);
        // ID and CreateTime are skipped, so an existing row keeps its key and creation time.
        foreach (var p in DeviceFields.All.Where(p => p.Name is not ("ID" or "CreateTime"))) p.SetValue(row, p.GetValue(model));
        // Read before saving, because saving turns an added entry into an unchanged one.
        var added = _db.Entry(row).State == EntityState.Added;
        await _db.SaveChangesAsync();
        return added ? "新增成功" : "更新成功";
    }

    /// <summary>
    /// A new device is added to the context and tracked, so it is inserted at the next save.
    /// </summary>
    private async Task<PandaDevice> Row(string code) => await _db.PandaDevice.FirstOrDefaultAsync(d => d.Code == code) ?? _db.PandaDevice.Add(new PandaDevice()).Entity;

    public Task<PagedList<DeviceManageModel>> GetDeviceList(string device, int pageSize, int pageIndex, string sorts, string fields, string dataSource, string query, int userID, bool userAccess)
    {
        var list = _db.Devices(device, userID, userAccess, query).Where(d => dataSource == null || d.DataSource == dataSource).Sort(sorts);
        // When fields are given, ID and CreateTime are put in front; a null fields copies every
        // property.
        var props = DeviceFields.List(fields?.Insert(0, "ID,CreateTime,"));
        return Task.FromResult(list.Select(d => new DeviceManageModel().With(m => Array.ForEach(props, p => p.SetValue(m, p.GetValue(d))))).ToPagedList(pageIndex, pageSize));
    }

    public async Task<(Stream stream, string fileName)> ExportDeviceInfos(string accountName, string info, string fieldGroup, string dateGroup, DateTime? timeFrom, DateTime? timeTo, string ids, int userID, bool IsData, bool userAccess, bool exportAll)
    {
        // exportAll drops the text filter; ids is a comma list of device IDs compared as text.
        var devices = _db.Devices(accountName, userID, userAccess, exportAll ? null : info).Where(d => ids == null || ids.Split(',').Contains($"{d.ID}")).OrderBy(d => d.Code).ToList();
        var props = DeviceFields.List(fieldGroup);
        var sheets = new Dictionary<string, object> { ["Devices"] = devices.Select(d => props.ToDictionary(p => p.Name, p => p.GetValue(d))).ToList() };
        if (IsData)
        {
            // Any dateGroup other than hour or month groups by day.
            var format = dateGroup == "hour" ? "yyyy-MM-dd HH:00" : dateGroup == "month" ? "yyyy-MM" : "yyyy-MM-dd";
            // Missing bounds cover the whole date range, a null sensor list takes every sensor,
            // and each group's value is the mean of its readings.
            sheets["History"] = (await _db.His(devices.Select(d => d.Code), null, timeFrom ?? DateTime.MinValue, timeTo ?? DateTime.MaxValue).ToListAsync())
                .GroupBy(h => (h.DeviceCode, h.SensorName, Time: h.Time.ToString(format))).OrderBy(g => g.Key)
                .Select(g => new { g.Key.DeviceCode, g.Key.SensorName, g.Key.Time, Value = g.Average(h => h.Value) }).ToList();
        }
        // Each dictionary key becomes one sheet; the position is reset so the caller reads from
        // the start.
        var stream = new MemoryStream();
        stream.SaveAs(sheets);
        stream.Position = 0;
        return (stream, $"{accountName}.xlsx");
    }

    public async Task<string> ImportDeviceInfos(string deviceType, string accountName, Stream file, string userID, string userName, string importGroup, bool isCheck)
    {
        // Codes that exist before the import, used at the end to split new rows from updated ones.
        var known = (await _db.PandaDevice.Select(d => d.Code).ToListAsync()).ToHashSet();
        var seen = new HashSet<string>();
        var refused = new List<string>();
        // The counter starts at the header row, so the first data row is reported as row 2.
        var line = 1;
        foreach (IDictionary<string, object> r in file.Query(true))
        {
            line++;
            var code = r.FirstOrDefault(c => DeviceFields.Find(c.Key)?.Name == "Code").Value?.ToString();
            var unknown = r.Keys.FirstOrDefault(k => DeviceFields.Find(k) == null);
            // A row is refused for a missing code, a column that is not a PandaDevice property, or
            // a code seen earlier in the file; only the first reason is reported.
            var why = string.IsNullOrWhiteSpace(code) ? "缺少编码" : unknown != null ? $"未知字段{unknown}" : !seen.Add(code) ? $"编码{code}重复" : null;
            if (why != null) refused.Add($"；第{line}行{why}");
            else if (!isCheck)
            {
                // Written only when isCheck is false; every column is copied onto the device and
                // its type is set from accountName.
                var device = await Row(code);
                foreach (var c in r) DeviceFields.Set(device, DeviceFields.Find(c.Key), c.Value);
                device.DeviceType = accountName;
            }
        }
        // One save for the whole file.
        await _db.SaveChangesAsync();
        // Counts come from the accepted codes, so in check mode they show what an import would do.
        var updated = seen.Count(known.Contains);
        return $"新增{seen.Count - updated}条，更新{updated}条，拒绝{refused.Count}条" + string.Concat(refused);
    }

    public async Task<List<AbnormalDevice>> CheckDeviceList(string device, string fields)
    {
        var devices = await _db.PandaDevice.Where(d => d.DeviceType == device).ToListAsync();
        // For each field, devices are grouped by the value as text; a blank value marks every
        // device in its group as empty, and a group of two or more marks each member as a
        // duplicate.
        return (from p in DeviceFields.List(fields)
                from g in devices.GroupBy(d => p.GetValue(d)?.ToString())
                let problem = string.IsNullOrWhiteSpace(g.Key) ? "空值" : g.Count() > 1 ? "重复" : null
                where problem != null
                from d in g
                select new AbnormalDevice { ID = d.ID, Code = d.Code, Field = p.Name, Value = g.Key, Problem = problem }).ToList();
    }

    public async Task FixDeviceInfo(List<AbnormalDevice> data)
    {
        // An unknown ID or field throws before anything is saved.
        foreach (var a in data) DeviceFields.Set(await _db.PandaDevice.FindAsync(a.ID) ?? throw new Exception($"设备{a.Code}不存在"), DeviceFields.Field(a.Field), a.Value);
        await _db.SaveChangesAsync();
    }

    /// <summary>
    /// deviceType matches the parent name of the device's type in IotDeviceTypeConfig.
    /// </summary>
    public Task<List<DeviceDetailInfo>> GetDeviceDetailInfo(string accountName, string deviceType, string name) =>
        _db.PandaDevice.Where(d => (accountName == null || d.DeviceType == accountName) && (name == null || d.Name.Contains(name))
            && (deviceType == null || _db.IotDeviceTypeConfig.Any(t => t.Name == d.DeviceType && t.ParentName == deviceType))).Select(d => d.As<DeviceDetailInfo>()).ToListAsync();

    public Task<List<FieldValues>> GetDeviceFieldGroup(string accountName, string fields, string querys)
    {
        // querys is a comma list of field=value pairs; a device must match every pair, compared as
        // text.
        var match = Split(querys).Select(c => c.Split('='));
        // A userID of 0 lifts the visibility restriction.
        var devices = _db.Devices(accountName, 0, false);
        return Task.FromResult(Count(devices.Where(d => match.All(c => DeviceFields.Field(c[0]).GetValue(d)?.ToString() == c[1])), DeviceFields.List(fields)));
    }

    // 只接受BaseDBContext的DbSet，表名和字段名只用于反射
    public Task<List<FieldValues>> GetAccountFieldValues(string tableName, string fields)
    {
        // Only a BaseDBContext property whose value enumerates rows is accepted; any other name
        // throws.
        var set = typeof(BaseDBContext).GetProperty(tableName);
        if (set?.GetValue(_db) is not IEnumerable<object> rows) throw new Exception($"不支持的表{tableName}");
        var type = set.PropertyType.GenericTypeArguments[0];
        return Task.FromResult(Count(rows.ToList(), Split(fields).Select(f => type.GetProperty(f) ?? throw new Exception($"未知字段{f}"))));
    }

    /// <summary>
    /// Counts rows per distinct text value of each field, with null counted as an empty string.
    /// </summary>
    private static List<FieldValues> Count(IEnumerable<object> rows, IEnumerable<PropertyInfo> props) =>
        props.Select(p => new FieldValues { Field = p.Name, Values = rows.CountBy(r => p.GetValue(r)?.ToString() ?? "").ToDictionary() }).ToList();

    public async Task SetAccoutType()
    {
        // Adds one IotDeviceTypeConfig for each distinct device type that devices use but that has
        // no config yet.
        var known = _db.IotDeviceTypeConfig.Select(t => t.Name);
        _db.AddRange((await _db.PandaDevice.Where(d => d.DeviceType != null && !known.Contains(d.DeviceType)).Select(d => d.DeviceType).Distinct().ToListAsync()).Select(n => new IotDeviceTypeConfig { Name = n }));
        await _db.SaveChangesAsync();
    }
}
