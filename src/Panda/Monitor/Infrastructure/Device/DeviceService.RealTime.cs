/*
 * Builds real-time device views from visible devices, their current sensor values and open alarms.
 * These feed trees, lists, reports, online and alarm totals, an Excel export and value-change
 * segments. Real is the shared builder. It filters devices by type, text, area and water, and
 * attaches last data time, open alarm count, online flag and the chosen sensors. It then filters
 * by online state. Most public methods only sort and page its output.
 */
using MiniExcelLibs;
using static Panda.Monitor.Infrastructure.HistoryData;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    List<T> Real<T>(int userID, bool userAccess, string types, string text, List<string> fields = null, string online = null, string area = null, string water = null) where T : NDevice, new()
    {
        var ts = Split(types);
        // An empty type list means all types; an empty area or water skips that filter.
        var devs = _db.Devices(null, userID, userAccess, text).Where(d => (ts.Count == 0 || ts.Contains(d.DeviceType))
            && (string.IsNullOrEmpty(area) || d.BelongArea == area) && (string.IsNullOrEmpty(water) || d.BelongWater == water)).OrderBy(d => d.Code).ToList();
        var codes = devs.Select(d => d.Code).ToList();
        var sensors = _db.Current(codes);
        // An alarm counts while its EndTime is null, and each open alarm adds one to AlarmCount.
        var alarms = _db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && a.EndTime == null).Select(a => a.DeviceCode).ToList();
        return devs.Select(d =>
        {
            var t = d.As<T>();
            (t.LastTime, t.AlarmCount) = (sensors[d.Code].Max(s => s.Time), alarms.Count(d.Code.Equals));
            t.Online = DeviceScope.IsOnline(t.LastTime);
            // Null or empty fields keep every sensor.
            t.Sensors = sensors[d.Code].Where(s => !(fields?.Count > 0) || fields.Contains(s.Name)).Select(s => s.As<SensorValueModel>()).ToList();
            return t;
        }).Where(r => string.IsNullOrEmpty(online) || r.Online == online is "1" or "在线").ToList();
    }

    /// <summary>
    /// The top-level call (type null) builds one child total per DeviceType, naming a null type "".
    /// Children get null Types, so nesting stops at one level. Count receives "" for each online
    /// device and "离线" for each offline one. Alarm counts devices with any open alarm.
    /// </summary>
    public static T Stat<T>(IEnumerable<NDevice> rows, string type = null) where T : DeviceTotal, new() => new T { DeviceType = type,
        Types = type == null ? rows.GroupBy(r => r.DeviceType).Select(g => Stat<DeviceTotal>(g, g.Key ?? "")).ToList() : null }.Count(rows.Select(r => r.Online ? "" : "离线")).With(t => t.Alarm = rows.Count(r => r.AlarmCount > 0));

    List<DeviceSensor> Sensors(string deviceCode) => _db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).ToList();

    public Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree q)
    {
        var all = Real<DeviceTreeModel>(q.UserID, q.UserAccess, q.DeviceTypes, q.QueryInfo);
        // Children are linked by ParentCode, and a device whose parent is absent becomes a root.
        all.ForEach(d => d.Children = all.Where(c => c.ParentCode == d.Code).ToList());
        // Roots are ordered by their type's position in the requested list. Unlisted types get -1
        // and come first.
        return Task.FromResult(all.Where(d => !all.Any(p => p.Code == d.ParentCode)).OrderBy(d => Split(q.DeviceTypes).IndexOf(d.DeviceType)).ToPagedList(q.PageIndex, q.PageSize));
    }

    public Task<PagedList<NDevice>> DeviceRealInfo(Q_DeviceRealInfo q) =>
        Task.FromResult(q.accountFieldParams.SelectMany(a => Real<NDevice>(q.userID, q.userAccess, a.accountName, q.queryInfo, a.fields)).Sort($"{q.orderField} {q.direction}").ToPagedList(q.pageIndex, q.pageSize));

    public Task<PagedList<DeviceInfo>> GetDeviceRealInfo(DeviceRealInfoSearch s) =>
        Task.FromResult(Real<DeviceInfo>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo, null, s.OnlineState).ToPagedList(s.PageIndex, s.PageSize));

    public Task<PagedList<DeviceSensorData>> RealDataBySensorType(Q_RealDataBySensor q) =>
        Task.FromResult(Real<DeviceSensorData>(q.UserID, q.UserAccess, q.DeviceType, q.QueryInfo, Split(q.SensorName)).ToPagedList(q.PageIndex, q.PageSize));

    public Task<PagedList<DeviceListModel>> GetEquipmentInfo(EquipmentInfoSearch s) =>
        Task.FromResult(Real<DeviceListModel>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo).ToPagedList(s.PageIndex, s.PageSize));

    public Task<PagedList<EquipmentData>> GetEquipmentDataReport(EquipmentReportSearch s) =>
        Task.FromResult(Real<NDevice>(s.UserID, s.UserAccess, s.DeviceType, s.QueryInfo, Split(s.SensorNames)).Select(d => new EquipmentData
            { DeviceCode = d.Code, DeviceName = d.Name, Time = d.LastTime ?? default, Values = d.Sensors.ToDictionary(x => x.Name, x => x.Value) }).ToPagedList(s.PageIndex, s.PageSize));

    public Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData q) =>
        Task.FromResult(q.stream.SelectMany(st => Sensors(st.deviceCode).Where(s => Split(st.sensorName).Contains(s.Name))).Select(s => new SensorsDataModel
            { DeviceCode = s.DeviceCode, SensorName = s.Name, Unit = s.Unit, Data = new() { new() { Time = s.Time ?? default, Value = s.Value } } }).ToList());

    public Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime(string deviceType, string deviceCode)
    {
        var ranges = _db.Ranges(deviceType);
        return Task.FromResult(Sensors(deviceCode).Select(s => s.As<DeviceSensorValue>().With(r =>
        {
            var c = ranges.GetValueOrDefault(s.Name);
            (r.MinValue, r.MaxValue, r.IsOver) = (c?.MinValue, c?.MaxValue, State(s.Value, c, true) != "正常");
        })));
    }

    public Task<List<SensorValueModel>> GetDeivceAllSensorValue(string deviceCode) => Task.FromResult(Sensors(deviceCode).Select(s => s.As<SensorValueModel>()).ToList());

    public Task<DeviceTotal> DevicesStatisAnalysis(DeviceStatisSearch s) => Task.FromResult(Stat<DeviceTotal>(Real<NDevice>(s.UserID, s.UserAccess, s.DeviceTypes, null)));

    public Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess) => Task.FromResult(Stat<DeviceOnLineStat>(Real<NDevice>(userID, userAccess, deviceTypes, null)));

    public Task<DeviceTotal> RealStatAnalyBySensorType(Q_RealDataBySensor q) => Task.FromResult(Stat<DeviceTotal>(Real<NDevice>(q.UserID, q.UserAccess, q.DeviceType, q.QueryInfo)));

    public Task<PagedList<DeviceState>> GetDeviceStateReport(Q_DeviceState q) =>
        Task.FromResult(Real<DeviceState>(q.userID, q.userAccess, q.deviceType, q.queryInfo, Split(q.fields), q.onlineState, q.belongArea, q.belongWater).Sort(q.sortFieldsAndDirection).ToPagedList(q.pageIndex, q.pageSize));

    public async Task<Stream> ExportDeviceStateReport(string deviceType, int userID, bool userAccess, string queryInfo, string fields, string onlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater)
    {
        var rows = Real<DeviceState>(userID, userAccess, deviceType, queryInfo, Split(fields), onlineState, belongArea, belongWater).Sort(sortFieldsAndDirection).ToPagedList(pageIndex, isAll ? 0 : pageSize).List;
        var ms = new MemoryStream();
        await ms.SaveAsAsync(rows.Select(r =>
        {
            var d = new Dictionary<string, object> { ["编码"] = r.Code, ["名称"] = r.Name, ["在线"] = r.Online, ["数据时间"] = r.LastTime, ["报警数"] = r.AlarmCount };
            // Fixed columns come first, then one column per requested field, null when the device
            // lacks that sensor.
            Split(fields).ForEach(f => d[f] = r.Sensors.FirstOrDefault(s => s.Name == f)?.Value);
            return d;
        }));
        // Rewinds after writing so the caller reads the workbook from the start.
        ms.Position = 0;
        return ms;
    }

    public Task<DeviceInfoModel> GetDeviceInfo(string deviceCode, string deviceType) =>
        Task.FromResult(Real<DeviceInfoModel>(0, false, deviceType, deviceCode).FirstOrDefault(d => d.Code == deviceCode));

    public Task<List<string>> GetDevicePicture(string deviceCode, string deviceType) =>
        Task.FromResult(Split(_db.PandaDevice.Where(d => d.Code == deviceCode).Select(d => d.Pictures).FirstOrDefault()));

    public Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus(string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int? startStatus)
    {
        var devs = _db.Devices(deviceType, userID, userAccess).Where(d => deviceCode == null || d.Code == deviceCode).ToDictionary(d => d.Code, d => d.Name);
        var res = new List<DeviceSensorDataAnalysis>();
        // Points are walked in device then time order. The last segment is extended to each point,
        // and a new segment starts when the device or value changes. Example: 0 at 10:00, 0 at
        // 10:05, 1 at 10:10 give segment 0 from 10:00 to 10:10 (10 minutes), then segment 1 from
        // 10:10.
        foreach (var h in _db.His(devs.Keys, new[] { sensorName }, Time(dateFrom), Time(dateTo, DateTime.Now)).OrderBy(h => h.DeviceCode).ThenBy(h => h.Time))
        {
            var cur = res.LastOrDefault();
            if (cur?.DeviceCode == h.DeviceCode) (cur.EndTime, cur.Duration) = (h.Time, (h.Time - cur.StartTime).TotalMinutes);
            if (cur?.DeviceCode != h.DeviceCode || cur.Status != h.Value) res.Add(new() { DeviceCode = h.DeviceCode, DeviceName = devs[h.DeviceCode], SensorName = sensorName, Status = h.Value, StartTime = h.Time, EndTime = h.Time });
        }
        // A null startStatus keeps every segment. The rest are sorted by StartTime in the given
        // direction.
        return Task.FromResult(res.Where(p => startStatus == null || p.Status == startStatus).Sort("StartTime " + direction));
    }
}
