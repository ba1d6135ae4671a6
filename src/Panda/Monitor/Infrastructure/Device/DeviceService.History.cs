/*
 * Builds device history reports by gathering sensor points, pivoting them into one row per device
 * and time step, and paging the rows. It also serves run-log exports, station series, cleaned
 * data, period comparisons, indicator stats, run hours and forecasts. Report is the shared
 * pipeline. It splits the visible devices into online ones (current values), platform-served ones
 * (history from IotPlatformClient) and the rest (database history). It optionally drops points
 * outside each device's point table, then hands them to Pivot. The public report methods differ
 * only in the flags they pass.
 */
using static Panda.Monitor.Infrastructure.HistoryData;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public Task<PagedList<EquipmentData>> EquipmentDataReport(Q_DeviceReport query) => Page<EquipmentData>(query);

    /// <summary>
    /// byBack keeps only sensors listed in the point table version of each device.
    /// </summary>
    public Task<PagedList<EquipmentData>> EquipmentDataReportByBack(Q_DeviceReport query) => Page<EquipmentData>(query, byBack: true);

    /// <summary>
    /// platform sends devices that IotPlatformClient lists to the platform for their history
    /// instead of the database.
    /// </summary>
    public Task<PagedList<EquipmentData>> EquipmentDataReportV2(Q_DeviceReport query) => Page<EquipmentData>(query, platform: true);

    public Task<PagedList<EquipmentHisData>> EquipmentDataHisReport(Q_DeviceHisReport querys) => Page<EquipmentHisData>(querys);

    public async Task<PagedList<EquipmentData>> EquipmentDataReports(Q_DeviceReports querys)
    {
        var rows = new List<EquipmentData>();
        // Each sub-query runs in real mode, and all rows are paged together as one list. A null
        // querys list gives an empty page.
        foreach (var q in querys.querys ?? new()) rows.AddRange(await Report<EquipmentData>(q, real: true));
        return rows.ToPagedList(querys.pageIndex, querys.pageSize);
    }

    async Task<PagedList<T>> Page<T>(Q_DeviceHisReport h, bool byBack = false, bool platform = false) where T : EquipmentData, new() =>
        (await Report<T>(h, byBack, platform)).ToPagedList(h.pageIndex, h.pageSize);

    // One row per device and step; real: online devices give their current values
    async Task<List<T>> Report<T>(Q_DeviceHisReport h, bool byBack = false, bool platform = false, bool real = false) where T : EquipmentData, new()
    {
        // A plain Q_DeviceHisReport has no user fields, so a blank Q_DeviceReport supplies default
        // userID and userAccess and a null queryInfo.
        var q = h as Q_DeviceReport ?? new();
        var codes = Split(h.deviceCodes);
        var sensors = Split(h.sensorNames);
        // An empty code list means every visible device. The dictionary also supplies row names
        // and bounds which codes can appear.
        var devs = _db.Devices(h.accountName, q.userID, q.userAccess, q.queryInfo).Where(d => codes.Count == 0 || codes.Contains(d.Code)).ToDictionary(d => d.Code, d => d.Name);
        DateTime from = Time(h.dateFrom, DateTime.Today), to = Time(h.dateTo, DateTime.Now);
        var online = real ? _db.OnlineCodes(devs.Keys) : new();
        var served = platform ? await IotPlatformClient.Devices(_httpClientFactory) : new();
        // Online and platform-served devices are excluded here, so each device's values come from
        // one source only.
        var pts = _db.His(devs.Keys.Where(c => !online.Contains(c) && !served.Contains(c)), sensors, from, to).ToList();
        foreach (var c in devs.Keys.Where(served.Contains)) pts.AddRange(await IotPlatformClient.History(_httpClientFactory, c, sensors, from, to));
        var cur = _db.DeviceSensor.Where(s => devs.Keys.Contains(s.DeviceCode)).ToList();
        if (byBack)
        {
            var ver = _db.PandaDevice.Where(d => devs.Keys.Contains(d.Code)).SelectMany(d => _db.PointAddressEntry.Where(e => e.VersionID == d.VersionID), (d, e) => new { d.Code, e.SensorName }).ToList();
            // Anonymous objects with the same property names and types compare by value, so
            // Contains matches exact (code, sensor) pairs.
            pts.RemoveAll(p => !ver.Contains(new { Code = p.DeviceCode, p.SensorName }));
        }
        // In real mode each online device adds one row of current values. Its time is the latest
        // sensor time, or to when no sensor has one. devs[g.Key] cannot miss, because cur holds
        // only codes from devs.
        return Pivot<T>(pts, devs, from, h.interval, h.statType).Concat(cur.Where(s => online.Contains(s.DeviceCode) && (sensors.Count == 0 || sensors.Contains(s.Name))).GroupBy(s => s.DeviceCode)
            .Select(g => new T { DeviceCode = g.Key, DeviceName = devs[g.Key], Time = g.Max(s => s.Time) ?? to, Values = g.ToDictionary(s => s.Name, s => s.Value) })).ToList();
    }

    /// <summary>
    /// With interval above 0, times are floored to steps counted from from. Example: from 08:00,
    /// interval 15, point 08:37 gives 37/15 = 2.47, truncated to 2, so the step is 08:30. Each
    /// sensor's values in a step are reduced by Agg(stat). With interval 0 or less, raw timestamps
    /// are kept.
    /// </summary>
    static List<T> Pivot<T>(IEnumerable<SensorHistory> pts, Dictionary<string, string> names, DateTime from, int interval, string stat) where T : EquipmentData, new() =>
        pts.GroupBy(h => (h.DeviceCode, Time: interval > 0 ? from.AddMinutes((int)((h.Time - from).TotalMinutes / interval) * interval) : h.Time)).OrderBy(g => g.Key)
            .Select(g => new T { DeviceCode = g.Key.DeviceCode, DeviceName = names.GetValueOrDefault(g.Key.DeviceCode), Time = g.Key.Time, Values = g.GroupBy(h => h.SensorName).ToDictionary(s => s.Key, s => s.Select(h => h.Value).Agg(stat)) }).ToList();

    /// <summary>
    /// Interval 0 makes every raw timestamp its own row, so the default from never affects
    /// grouping.
    /// </summary>
    public Task<PagedList<RunLogHistory>> GetRunLogHistory(QueryRunLog query) => Task.FromResult(Pivot<RunLogHistory>(_db.His(new[] { query.DeviceCode }, null, Time(query.StartTime), Time(query.EndTime, DateTime.Now)),
        _db.PandaDevice.Where(d => d.Code == query.DeviceCode).ToDictionary(d => d.Code, d => d.Name), default, 0, null).ToPagedList(query.PageIndex, query.PageSize));

    public async Task<string> ExportDeviceHistoryInfo(ExportRunLog exportRunLog)
    {
        var rows = (await GetRunLogHistory(exportRunLog)).List;
        // Columns are the union of sensor names over all rows; a row lacking a sensor gets null
        // there.
        var names = rows.SelectMany(r => r.Values.Keys).Distinct().ToList();
        // Each export row starts with code, name and time columns, then one column per sensor
        // name.
        return Export(rows.Select(r => names.Aggregate(new Dictionary<string, object> { ["设备编码"] = r.DeviceCode, ["设备名称"] = r.DeviceName, ["时间"] = r.Time }, (d, n) => d.With(x => x[n] = r.Values.GetValueOrDefault(n)))), "历史数据");
    }

    public Task<List<SensorsDataModel>> GetSensorsDataForStation(SensorsStationSearch search) => Station<SensorsDataModel>(search);

    /// <summary>
    /// Station receives a loader that reads database history for one code, a sensor list and a
    /// span.
    /// </summary>
    Task<List<T>> Station<T>(SensorsStationSearch s) where T : SensorsDataModel, new() => _db.Station<T>(s, (c, n, f, t) => Task.FromResult(_db.His(new[] { c }, n, f, t).ToList()));

    /// <summary>
    /// Without a sensor name, every current sensor of the device is requested. Times are passed as
    /// sortable "s" format strings.
    /// </summary>
    public async Task<IEnumerable<OneSensorValue>> GetDeviceHisData(DeviceHisSearch search) => await Station<OneSensorValue>(new()
    {
        dateFrom = search.StartTime?.ToString("s"), dateTo = search.EndTime?.ToString("s"),
        acrossTables = new() { new() { accountName = search.DeviceType, deviceCode = search.DeviceCode, sensorNames = search.SensorName != null ? Split(search.SensorName) : Sensors(search.DeviceCode).Select(s => s.Name).ToList() } }
    });

    public Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search) =>
        Station<SensorsCleanDataModel>(new() { acrossTables = search.acrossTables, dateFrom = search.dateFrom, dateTo = search.dateTo, ignoreOutliers = true });

    public Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach serach)
    {
        var devs = _db.PandaDevice.Where(d => d.DeviceType == serach.DeviceType).ToDictionary(d => d.Code, d => d.Name);
        var codes = Split(serach.DeviceCodes);
        var r = _db.Ranges(serach.DeviceType);
        // Explicit codes override the type's devices; names for codes outside the type come out
        // null. Points are ordered in the query, then kept in memory only where State returns "正常"
        // against the type's ranges.
        return Task.FromResult(_db.His(codes.Count > 0 ? codes : devs.Keys, Split(serach.SensorNames), Time(serach.StartTime), Time(serach.EndTime, DateTime.Now)).OrderBy(h => h.DeviceCode).ThenBy(h => h.Time).ToList()
            .Where(h => State(h.Value, r.GetValueOrDefault(h.SensorName), true) == "正常")
            .Select(h => h.As<DeviceMonitorData>().With(x => x.DeviceName = devs.GetValueOrDefault(h.DeviceCode))).ToPagedList(serach.PageIndex, serach.PageSize));
    }

    /// <summary>
    /// One DayValue per device over [from, from + days). Devices without points are absent and read
    /// back as null through GetValueOrDefault.
    /// </summary>
    Dictionary<string, double?> Period(IEnumerable<string> codes, string sensor, DateTime from, int days) =>
        _db.His(codes, new[] { sensor }, from, from.AddDays(days)).ToList().GroupBy(h => h.DeviceCode).ToDictionary(g => g.Key, g => DayValue(sensor, g.Select(h => h.Value)));

    /// <summary>
    /// Accepts numeric or word codes. Anything else gives 0, which makes callers use explicit
    /// times.
    /// </summary>
    static int Days(string t) => t switch { "1" or "day" => 1, "2" or "week" => 7, "3" or "month" => 30, "4" or "year" => 365, _ => 0 };

    public Task<List<EquipmentDataCompare>> GetSensorDataCompare(string deviceType, string sensorName, string supplyType, string dateType, string largeTime, string smallTime, string queryInfo, string orderField, string direction, int userID, bool userAccess)
    {
        var days = Days(dateType);
        // For a preset, the large period is the last days ending now and the small period is the
        // days before it. Example: week gives now-7d to now and now-14d to now-7d.
        var large = days > 0 ? DateTime.Now.AddDays(-days) : Time(largeTime);
        var small = days > 0 ? large.AddDays(-days) : Time(smallTime);
        var devs = _db.Devices(deviceType, userID, userAccess, queryInfo);
        var codes = devs.Select(d => d.Code).ToList();
        // Without a preset, each period starts at its given time and spans one day, because
        // Math.Max turns 0 into 1.
        var l = Period(codes, sensorName, large, Math.Max(days, 1));
        var s = Period(codes, sensorName, small, Math.Max(days, 1));
        // A null orderField sorts by DeviceCode.
        return Task.FromResult(devs.Select(d => new EquipmentDataCompare { DeviceCode = d.Code, DeviceName = d.Name, LargeValue = l.GetValueOrDefault(d.Code), SmallValue = s.GetValueOrDefault(d.Code) })
            .Sort($"{orderField ?? "DeviceCode"} {direction}"));
    }

    public Task<IndexStatSum> GetIndexStat(string BussinessIndicator, string dType, string deviceCodes, string computeType, string startTime, string endTime, string dateType, string staticType, int userID, bool userAccess)
    {
        var asked = Split(deviceCodes);
        var area = staticType == "area";
        // With staticType "area", requested codes are matched against BelongArea, and results are
        // labelled and grouped by area instead of device name.
        var devs = _db.Devices(dType, userID, userAccess).Where(d => asked.Count == 0 || asked.Contains(area ? d.BelongArea : d.Code)).ToDictionary(d => d.Code, d => area ? d.BelongArea : d.Name);
        DateTime from = Time(startTime, DateTime.Today.AddDays(-30)), to = Time(endTime, DateTime.Now);
        var stats = _db.DeviceDayStat.Where(s => devs.Keys.Contains(s.DeviceCode) && s.SensorName == BussinessIndicator && s.Day >= from && s.Day <= to).ToList();
        // The group key is the day formatted per dateType, so year and month roll several days
        // into one group.
        var fmt = dateType == "year" ? "yyyy" : dateType == "month" ? "yyyy-MM" : "yyyy-MM-dd";
        return Task.FromResult(new IndexStatSum
        {
            Total = stats.Select(s => s.Value).Agg(computeType),
            List = stats.GroupBy(s => (Name: devs[s.DeviceCode], Time: s.Day.ToString(fmt))).OrderBy(g => g.Key).Select(g => new NameData { Name = g.Key.Name, Time = g.Key.Time, Value = g.Select(s => s.Value).Agg(computeType) }).ToList()
        });
    }

    // Run hours per day: the time from each value above 0 to the next value
    public Task<List<NameData>> GetRunHourDataReport(string accountName, string code, string name, string type)
    {
        // day covers today only and week the 7 days ending today. An unknown type still covers one
        // day.
        var from = DateTime.Today.AddDays(1 - Math.Max(Days(type), 1));
        var h = _db.His(new[] { code }, new[] { name }, from, DateTime.Now).OrderBy(x => x.Time).ToList();
        // Each interval is credited entirely to the day of its first point, so a run crossing
        // midnight counts toward the day it started. The last point adds nothing.
        var hours = h.Zip(h.Skip(1), (a, b) => (Day: a.Time.Date, H: a.Value > 0 ? (b.Time - a.Time).TotalHours : 0)).ToList();
        // One entry per day from from through today, with 0 for days without running, rounded to 2
        // decimals.
        return Task.FromResult(Enumerable.Range(0, (DateTime.Today - from).Days + 1).Select(i => from.AddDays(i))
            .Select(d => new NameData { Name = name, Time = d.ToString("yyyy-MM-dd"), Value = Math.Round(hours.Where(x => x.Day == d).Sum(x => x.H), 2) }).ToList());
    }

    public Task<PredictDataResult> GetDevicePredictData(PredictSearch search) => Task.FromResult(_db.Forecast(search.DeviceCode, search.SensorName, Time(search.StartTime, DateTime.Today), Time(search.EndTime, DateTime.Now), 7));
}
