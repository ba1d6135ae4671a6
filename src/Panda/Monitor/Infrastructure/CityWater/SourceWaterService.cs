/*
 * Builds pump-scheduling reports, flow figures and permit usage for water source devices. Periods
 * replays status history into time spans, each labelled by the set of pumps in the wanted state.
 * The two regulation-scheme methods filter, group and page those spans. The flow methods read and
 * store day and month records, and GetPermit adds yearly usage to each permit.
 */
namespace Panda.Monitor.Infrastructure;

public class SourceWaterService(BaseDBContext db) : ISourceWaterService
{
    /// <summary>
    /// For each name, averages every sample with that sensor name across all given spans, so spans
    /// with more samples weigh more. A name with no non-null values gets null, and names must be
    /// distinct or ToDictionary throws.
    /// </summary>
    private static Dictionary<string, double?> Avg(IEnumerable<DeviceRuglationSchemeList> ps, string[] names) =>
        names.ToDictionary(n => n, n => ps.SelectMany(p => p.Values).Where(h => h.SensorName == n).Average(h => h.Value));

    // 方案：状态指标（泵名+field）等于status的泵的集合
    private List<DeviceRuglationSchemeList> Periods(string deviceType, string status, string field, string deviceCode, string dateFrom, string dateTo, int userID, bool userAccess, params string[] names)
    {
        // A null deviceCode keeps every device the user may see.
        var devs = db.Devices(deviceType, userID, userAccess).Where(d => deviceCode == null || d.Code == deviceCode).ToDictionary(d => d.Code, d => d.Name);
        var rows = db.His(devs.Keys, null, HistoryData.Time(dateFrom, DateTime.Today), HistoryData.Time(dateTo, DateTime.Now))
            .Where(h => h.SensorName.EndsWith(field) || names.Contains(h.SensorName)).OrderBy(h => h.Time).ToList();
        var res = new List<DeviceRuglationSchemeList>();
        foreach (var g in rows.GroupBy(h => h.DeviceCode))
        {
            // The sorted set makes the same pumps always produce the same scheme string.
            var run = new SortedSet<string>();
            DeviceRuglationSchemeList cur = null;
            foreach (var t in g.GroupBy(h => h.Time))
            {
                foreach (var h in t.Where(h => h.SensorName.EndsWith(field)))
                    _ = h.Value == double.Parse(status) ? run.Add(h.SensorName[..^field.Length]) : run.Remove(h.SensorName[..^field.Length]);
                var s = string.Join(",", run);
                // Each timestamp stretches the current span up to itself, so a span ends where the
                // next scheme starts. The last span ends at the last sample.
                if (cur != null) cur.EndTime = t.Key;
                if (cur?.Scheme != s)
                    res.Add(cur = new DeviceRuglationSchemeList { DeviceCode = g.Key, DeviceName = devs[g.Key], Scheme = s, StartTime = t.Key, EndTime = t.Key });
                // Target values go to the span in force at this timestamp, which is the new span
                // if the scheme just changed.
                cur.Values.AddRange(t.Where(h => names.Contains(h.SensorName)));
            }
        }
        res.ForEach(p => (p.Hours, p.Targets) = ((p.EndTime - p.StartTime).TotalHours, Avg(new[] { p }, names)));
        return res.Where(p => p.Scheme != "").ToList();
    }

    public Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport(string deviceType, string status, string field, string field1, string field2, string deviceCode, int deviceNum, string dateFrom, string dateTo, int pageIndex, int pageSize, int userID, bool userAccess) =>
        Task.FromResult(Periods(deviceType, status, field, deviceCode, dateFrom, dateTo, userID, userAccess, field1, field2)
            .Where(p => deviceNum <= 0 || p.Scheme.Split(',').Length == deviceNum).GroupBy(p => (p.DeviceCode, p.DeviceName, p.Scheme))
            .Select(g => new DeviceRegulationSchemeSum { DeviceCode = g.Key.DeviceCode, DeviceName = g.Key.DeviceName, Scheme = g.Key.Scheme, Hours = g.Sum(p => p.Hours), Targets = Avg(g, [field1, field2]) })
            .ToPagedList(pageIndex, pageSize));

    public Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList(string deviceType, string status, string field, string[] targets, string deviceCode, string dateFrom, string dateTo, string minFlow, string maxFlow, int pageIndex, int pageSize, int userID, bool userAccess) =>
        Task.FromResult(Periods(deviceType, status, field, deviceCode, dateFrom, dateTo, userID, userAccess, targets[..4])
            .Where(p => p.Targets[targets[0]] is var f && (minFlow == null || f >= double.Parse(minFlow)) && (maxFlow == null || f <= double.Parse(maxFlow))).ToPagedList(pageIndex, pageSize));

    public async Task<SourceDeviceInfoModel> GetSourceDeviceInfo(string deviceCode) => new SourceDeviceInfoModel
    {
        Device = await db.PandaDevice.FirstOrDefaultAsync(d => d.Code == deviceCode),
        Sensors = await db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).ToListAsync()
    };

    public async Task<FlowRealTimeResult> GetFlowRealTimeResult(FlowRealTimeParam param)
    {
        // month is the first day of the current month: on the 17th, AddDays(1 - 17) goes back 16
        // days.
        DateTime now = DateTime.Now, day = now.Date, month = day.AddDays(1 - day.Day);
        var recs = await db.FlowRecord.Where(r => r.DeviceCode == param.DeviceCode && r.Time >= month).ToListAsync();
        double V(string type, DateTime t) => recs.Where(r => r.Type == type && r.Time >= t).Sum(r => r.Value);
        // Volume since t is the sum of Rise's per-device values for the total sensor, plus any
        // "correct" records since t.
        double Rise(DateTime t) => db.Rise(new[] { param.DeviceCode }, param.TotalName, t, now).Values.Sum() + V("correct", t);
        return new FlowRealTimeResult
        {
            Flow = await db.DeviceSensor.Where(s => s.DeviceCode == param.DeviceCode && s.Name == param.FlowName).Select(s => s.Value).FirstOrDefaultAsync() ?? 0,
            DayVolume = Rise(day), MonthVolume = Rise(month), DayPlan = V("dayPlan", day), MonthPlan = V("monthPlan", month)
        };
    }

    public async Task SaveFlowRealTimeData(SaveFlowRealTimeParam param)
    {
        // Month plans are pinned to the first of their month and other types to their day, so the
        // lookup finds the record for the same period. ID stays 0 when none matches.
        param.Time = param.Type == "monthPlan" ? param.Time.Date.AddDays(1 - param.Time.Day) : param.Time.Date;
        param.ID = await db.FlowRecord.Where(r => r.DeviceCode == param.DeviceCode && r.Type == param.Type && r.Time == param.Time).Select(r => r.ID).FirstOrDefaultAsync();
        await db.Save(param);
    }

    public async Task<IEnumerable<SourcePermit>> GetPermit(string name, string waterWorksCode, string waterSourceCode, int year)
    {
        var l = await db.SourcePermit.Where(p => (name == null || p.Name.Contains(name)) && (waterWorksCode == null || p.WaterWorksCode == waterWorksCode)
            && (waterSourceCode == null || p.WaterSourceCode.Contains(waterSourceCode)) && (year == 0 || p.Year == year)).ToListAsync();
        // Usage sums Rise of 累计流量 over the permit's calendar year, across the codes
        // HistoryData.Split takes from WaterSourceCode. A year of 0 in the filter above matches
        // any year.
        l.ForEach(p => p.Used = db.Rise(HistoryData.Split(p.WaterSourceCode), "累计流量", new DateTime(p.Year, 1, 1), new DateTime(p.Year + 1, 1, 1)).Values.Sum());
        return l;
    }
}
