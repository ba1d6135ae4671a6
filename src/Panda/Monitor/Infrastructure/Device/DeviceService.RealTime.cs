using System.Reflection;
using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    static List<string> Names(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    // 设备及其实时值（fields为空时全部指标）、在线、未结束报警数、是否关注
    List<T> Real<T>(int userID, bool userAccess, string types, string text, IEnumerable<string> fields = null, string online = null, string area = null, string water = null) where T : NDevice, new()
    {
        var (ts, fs) = (Names(types), fields?.ToList() ?? new());
        var devs = _db.VisibleDevices(userID, userAccess).Where(d => (ts.Count == 0 || ts.Contains(d.DeviceType)) && (string.IsNullOrEmpty(text) || d.Code.Contains(text) || d.Name.Contains(text))
            && (string.IsNullOrEmpty(area) || d.BelongArea == area) && (string.IsNullOrEmpty(water) || d.BelongWater == water)).OrderBy(d => d.Code).ToList();
        var codes = devs.Select(d => d.Code).ToList();
        var times = _db.LastTimes(codes);
        var sensors = _db.DeviceSensor.Where(s => codes.Contains(s.DeviceCode) && (fs.Count == 0 || fs.Contains(s.Name))).ToList();
        var alarms = _db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && a.EndTime == null).GroupBy(a => a.DeviceCode).ToDictionary(g => g.Key, g => g.Count());
        var att = _db.StationAttention.Where(a => a.UserID == userID && codes.Contains(a.DeviceCode)).Select(a => a.DeviceCode).ToHashSet();
        return devs.Select(d =>
        {
            var t = d.As<T>();
            (t.LastTime, t.AlarmCount, t.IsAttention) = (times.GetValueOrDefault(d.Code), alarms.GetValueOrDefault(d.Code), att.Contains(d.Code));
            t.Online = DeviceScope.IsOnline(t.LastTime);
            t.Sensors = sensors.Where(s => s.DeviceCode == d.Code).Select(s => s.As<SensorValueModel>()).ToList();
            return t;
        }).Where(r => string.IsNullOrEmpty(online) || r.Online == online is "1" or "在线").ToList();
    }

    // 按"字段 方向,字段 方向"排序，字段为指标名或设备属性
    static IEnumerable<T> Sort<T>(IEnumerable<T> rows, string spec) where T : NDevice
    {
        var o = rows.OrderBy(r => 0);
        foreach (var f in Names(spec).Select(p => p.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
        {
            object Key(T r) => r.Sensors.FirstOrDefault(s => s.Name == f[0])?.Value ?? typeof(T).GetProperty(f[0], BindingFlags.IgnoreCase | BindingFlags.Public | BindingFlags.Instance)?.GetValue(r);
            o = f.Length > 1 && f[1].ToLower() == "desc" ? o.ThenByDescending(Key) : o.ThenBy(Key);
        }
        return o;
    }

    public static T Stat<T>(IEnumerable<NDevice> rows, string type = null) where T : DeviceTotal, new()
    {
        var c = new T { DeviceType = type, Total = rows.Count(), OnLine = rows.Count(r => r.Online), Alarm = rows.Count(r => r.AlarmCount > 0) };
        c.OffLine = c.Total - c.OnLine;
        if (type == null) c.Types = rows.GroupBy(r => r.DeviceType).Select(g => Stat<DeviceTotal>(g, g.Key ?? "")).ToList();
        return c;
    }

    public Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree q)
    {
        var all = Real<DeviceTreeModel>(q.UserID, q.UserAccess, q.DeviceTypes, q.QueryInfo);
        all.ForEach(d => d.Children = all.Where(c => c.ParentCode == d.Code).ToList());
        return Task.FromResult(all.Where(d => !all.Any(p => p.Code == d.ParentCode)).OrderBy(d => Names(q.DeviceTypes).IndexOf(d.DeviceType)).ToPagedList(q.PageIndex, q.PageSize));
    }

    public Task<PagedList<NDevice>> DeviceRealInfo(Q_DeviceRealInfo q) =>
        Task.FromResult(Sort(q.accountFieldParams.SelectMany(a => Real<NDevice>(q.userID, q.userAccess, a.accountName, q.queryInfo, a.fields)), $"{q.orderField} {q.direction}").ToPagedList(q.pageIndex, q.pageSize));

    public Task<PagedList<DeviceInfo>> GetDeviceRealInfo(DeviceRealInfoSearch s) =>
        Task.FromResult(Real<DeviceInfo>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo, null, s.OnlineState).ToPagedList(s.PageIndex, s.PageSize));

    public Task<PagedList<DeviceSensorData>> RealDataBySensorType(Q_RealDataBySensor q) =>
        Task.FromResult(Real<DeviceSensorData>(q.UserID, q.UserAccess, q.DeviceType, q.QueryInfo, Names(q.SensorName)).ToPagedList(q.PageIndex, q.PageSize));

    public Task<PagedList<DeviceListModel>> GetEquipmentInfo(EquipmentInfoSearch s) =>
        Task.FromResult(Real<DeviceListModel>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo).ToPagedList(s.PageIndex, s.PageSize));

    public Task<PagedList<EquipmentData>> GetEquipmentDataReport(EquipmentReportSearch s) =>
        Task.FromResult(Real<NDevice>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo, Names(s.SensorNames)).Select(d => new EquipmentData
            { DeviceCode = d.Code, DeviceName = d.Name, Time = d.LastTime ?? default, Values = d.Sensors.ToDictionary(x => x.Name, x => x.Value) }).ToPagedList(s.PageIndex, s.PageSize));

    public Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData q) =>
        Task.FromResult(q.stream.SelectMany(st => _db.DeviceSensor.Where(s => s.DeviceCode == st.deviceCode).ToList().Where(s => st.sensorName == null || Names(st.sensorName).Contains(s.Name))).Select(s => new SensorsDataModel
            { DeviceCode = s.DeviceCode, SensorName = s.Name, Unit = s.Unit, Data = new() { new SensorHistory { Time = s.Time ?? default, Value = s.Value } } }).ToList());

    public Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime(string deviceType, string deviceCode)
    {
        var cfg = _db.DeviceIndicatorConfig.Where(c => c.DeviceType == deviceType).ToList();
        return Task.FromResult(_db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).ToList().Select(s =>
        {
            var r = s.As<DeviceSensorValue>();
            var c = cfg.FirstOrDefault(c => c.Name == s.Name);
            (r.MinValue, r.MaxValue, r.IsOver) = (c?.MinValue, c?.MaxValue, s.Value < c?.MinValue || s.Value > c?.MaxValue);
            return r;
        }));
    }

    public Task<List<SensorValueModel>> GetDeivceAllSensorValue(string deviceCode) =>
        Task.FromResult(_db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).ToList().Select(s => s.As<SensorValueModel>()).ToList());

    public Task<DeviceTotal> DevicesStatisAnalysis(DeviceStatisSearch s) => Task.FromResult(Stat<DeviceTotal>(Real<NDevice>(s.UserID, s.UserAccess, s.DeviceTypes, null)));

    public Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess) => Task.FromResult(Stat<DeviceOnLineStat>(Real<NDevice>(userID, userAccess, deviceTypes, null)));

    public Task<DeviceTotal> RealStatAnalyBySensorType(Q_RealDataBySensor q) => Task.FromResult(Stat<DeviceTotal>(Real<NDevice>(q.UserID, q.UserAccess, q.DeviceType, q.QueryInfo)));

    public Task<PagedList<DeviceState>> GetDeviceStateReport(Q_DeviceState q) =>
        Task.FromResult(Sort(Real<DeviceState>(q.userID, q.userAccess, q.deviceType, q.queryInfo, Names(q.fields), q.onlineState, q.belongArea, q.belongWater), q.sortFieldsAndDirection).ToPagedList(q.pageIndex, q.pageSize));

    public async Task<Stream> ExportDeviceStateReport(string deviceType, int userID, bool userAccess, string queryInfo, string fields, string onlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater)
    {
        var rows = (await GetDeviceStateReport(new Q_DeviceState { deviceType = deviceType, userID = userID, userAccess = userAccess, queryInfo = queryInfo, fields = fields, onlineState = onlineState,
            pageIndex = pageIndex, pageSize = isAll ? 0 : pageSize, sortFieldsAndDirection = sortFieldsAndDirection, belongArea = belongArea, belongWater = belongWater })).List;
        var ms = new MemoryStream();
        ms.SaveAs(rows.Select(r =>
        {
            var d = new Dictionary<string, object> { ["编码"] = r.Code, ["名称"] = r.Name, ["在线"] = r.Online, ["数据时间"] = r.LastTime, ["报警数"] = r.AlarmCount };
            Names(fields).ForEach(f => d[f] = r.Sensors.FirstOrDefault(s => s.Name == f)?.Value);
            return d;
        }));
        ms.Position = 0;
        return ms;
    }

    public Task<DeviceInfoModel> GetDeviceInfo(string deviceCode, string deviceType) =>
        Task.FromResult(Real<DeviceInfoModel>(0, false, deviceType, deviceCode).FirstOrDefault(d => d.Code == deviceCode));

    public Task<List<string>> GetDevicePicture(string deviceCode, string deviceType) =>
        Task.FromResult(Names(_db.PandaDevice.Where(d => d.Code == deviceCode).Select(d => d.Pictures).FirstOrDefault()));

    // 状态指标的历史按值连续分段
    public Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus(string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int? startStatus)
    {
        var devs = _db.VisibleDevices(userID, userAccess).Where(d => d.DeviceType == deviceType && (deviceCode == null || d.Code == deviceCode)).ToDictionary(d => d.Code, d => d.Name);
        DateTime.TryParse(dateFrom, out var from);
        var to = DateTime.TryParse(dateTo, out var t) ? t : DateTime.Now;
        var res = new List<DeviceSensorDataAnalysis>();
        DeviceSensorDataAnalysis cur = null;
        foreach (var h in _db.SensorHistory.Where(h => devs.Keys.Contains(h.DeviceCode) && h.SensorName == sensorName && h.Time >= from && h.Time <= to).OrderBy(h => h.DeviceCode).ThenBy(h => h.Time))
        {
            if (cur?.DeviceCode == h.DeviceCode) (cur.EndTime, cur.Duration) = (h.Time, (h.Time - cur.StartTime).TotalMinutes);
            if (cur?.DeviceCode != h.DeviceCode || cur.Status != h.Value) res.Add(cur = new() { DeviceCode = h.DeviceCode, DeviceName = devs[h.DeviceCode], SensorName = sensorName, Status = h.Value, StartTime = h.Time, EndTime = h.Time });
        }
        var r = res.Where(p => startStatus == null || p.Status == startStatus);
        return Task.FromResult((direction == "desc" ? r.OrderByDescending(p => p.StartTime) : r.OrderBy(p => p.StartTime)).ToList());
    }
}
