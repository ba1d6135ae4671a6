/*
 * Computes the monitoring dashboards: device status tallies, real-time exports, per-sensor history
 * ranges, leakage, alarm and pressure statistics, forecasts, platform and video counts, host load
 * and water loss. Each service first narrows devices to those the user may see, through the
 * context's Devices or Codes. It then combines current values, online status, history or counter
 * rises, mostly in memory. The using static import lets HistoryData members such as Split be
 * called unqualified.
 */
using static Panda.Monitor.Infrastructure.HistoryData;

namespace Panda.Monitor.Infrastructure;

public class AcrossTableService(BaseDBContext db) : IAcrossTableService
{
    // A device's state is its first indicator out of range, else normal
    public Task<List<DeviceSumStatus>> DevicesStatisAnalysis(Q_DevicesStatisAnalysis query) => Task.FromResult(Split(query.DeviceTypes).Select(t =>
    {
        var codes = db.Codes(t, query.UserID, query.UserAccess);
        var r = db.Ranges(t);
        var on = db.OnlineCodes(codes);
        var v = db.Current(codes);
        // Offline devices count as 离线. An online device takes the first state among its current
        // values that is not 正常, so one whose readings give 正常 and then some state X counts under
        // X. An online device with no readings counts as 正常.
        return new DeviceSumStatus { DeviceType = t }.Count(codes.Select(c => !on.Contains(c) ? "离线" : v[c].Select(s => State(s.Value, r.GetValueOrDefault(s.Name), true)).FirstOrDefault(x => x != "正常") ?? "正常"));
    }).ToList());

    public Task<string> ExportDeviceRealInfo(AccountFieldParamData paramData)
    {
        var types = Split(paramData.AccountName);
        var devs = db.Devices(null, paramData.UserID, paramData.UserAccess).Where(d => types.Contains(d.DeviceType)).ToList();
        var v = db.Current(devs.Select(d => d.Code).ToList());
        // Each row starts with code, name and type columns, then holds one column per requested
        // field. That column has the sensor's current value, or null when the device lacks it. A
        // null Fields list yields only the three fixed columns.
        return Task.FromResult(Export(devs.Select(d => (paramData.Fields ?? new()).Aggregate(new Dictionary<string, object> { ["设备编码"] = d.Code, ["设备名称"] = d.Name, ["设备类型"] = d.DeviceType },
            (r, f) => r.With(r => r[f] = v[d.Code].FirstOrDefault(s => s.Name == f)?.Value))), "实时数据"));
    }
}

public class BIService(BaseDBContext db) : IBIService
{
    public Task<MinDatas> GetNigitMinDatas(string deviceType, string sensorName, DateTime dateFrom, DateTime dateTo, int userID, bool userAccess)
    {
        var devs = db.Devices(deviceType, userID, userAccess);
        // History for all visible devices is fetched in one query, sorted by time, then split per
        // device by a lookup.
        var h = db.His(devs.Select(d => d.Code), new[] { sensorName }, dateFrom, dateTo).OrderBy(x => x.Time).ToList().ToLookup(x => x.DeviceCode);
        // A device with no history in the range gets an empty Data list and null Min and Max.
        return Task.FromResult(new MinDatas { Devices = devs.Select(d => new MinData { DeviceCode = d.Code, DeviceName = d.Name, SensorName = sensorName, Data = h[d.Code].ToList(),
            Min = h[d.Code].Min(x => x.Value), Max = h[d.Code].Max(x => x.Value), Avg = h[d.Code].Select(x => x.Value).Agg("avg") }).ToList() });
    }
}

public class LeakageService(BaseDBContext db) : ILeakageService
{
    /// <summary>
    /// Rate scales the mean night flow to the whole period and divides it by supply. Night flow 2,
    /// 30 days and supply 14400 give 2 × 24 × 30 / 14400 × 100 = 10.00. Zero supply gives 0.
    /// </summary>
    static T Rate<T>(T t, double supply, double night, double days) where T : TotalLeakage =>
        t.With(t => (t.Supply, t.NightFlow, t.LeakageRate) = (supply, Math.Round(night, 4), supply > 0 ? Math.Round(night * 24 * days / supply * 100, 2) : 0));

    // Night flow: the mean of each day's least flow between 02:00 and 04:00
    (List<LeakageData>, double) Rows(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string totalFlowName, string instanceFlowName)
    {
        DateTime from = Time(dateFrom), to = Time(dateTo);
        // The end moves forward one year, month or day, so the period named by dateTo is included
        // in full.
        to = dateType == "year" ? to.AddYears(1) : dateType == "month" ? to.AddMonths(1) : to.AddDays(1);
        var devs = db.Devices(deviceType, userID, userAccess, queryInfo);
        var codes = devs.Select(d => d.Code).ToList();
        var supply = db.Rise(codes, totalFlowName, from, to);
        // Only readings from 02:00 to 03:59 count; a device with none is missing from the
        // dictionary.
        var night = db.His(codes, new[] { instanceFlowName }, from, to).ToList().Where(h => h.Time.Hour is >= 2 and < 4).GroupBy(h => h.DeviceCode)
            .ToDictionary(g => g.Key, g => g.GroupBy(h => h.Time.Date).Average(d => d.Min(h => h.Value.Value)));
        // Days spans the widened range, so it includes the final period.
        var days = (to - from).TotalDays;
        // Devices without rise or night data get 0 for both, and therefore a 0 rate.
        return (devs.Select(d => Rate(new LeakageData { DeviceCode = d.Code, DeviceName = d.Name }, supply.GetValueOrDefault(d.Code), night.GetValueOrDefault(d.Code), days)).ToList(), days);
    }

    public Task<TotalLeakage> GetTotalLeakageRate(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string totalFlowName, string instanceFlowName)
    {
        var (rows, days) = Rows(deviceType, dateType, dateFrom, dateTo, userID, userAccess, queryInfo, totalFlowName, instanceFlowName);
        // The total rate comes from summed supply and summed night flow (already rounded per
        // device), not from averaging the device rates.
        return Task.FromResult(Rate(new TotalLeakage(), rows.Sum(r => r.Supply), rows.Sum(r => r.NightFlow), days));
    }

    /// <summary>
    /// Sorting happens before paging; when sortFields is null, the highest leakage rate comes
    /// first.
    /// </summary>
    public Task<PagedList<LeakageData>> GetDeviceLeakageAnalysis(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string sortFields, int pageIndex, int pageSize, string totalFlowName, string instanceFlowName) =>
        Task.FromResult(Rows(deviceType, dateType, dateFrom, dateTo, userID, userAccess, queryInfo, totalFlowName, instanceFlowName).Item1.Sort(sortFields ?? "LeakageRate desc").ToPagedList(pageIndex, pageSize));
}

public class MobileDeviceService(BaseDBContext db) : IMobileDeviceService
{
    public Task<PagedList<IndicatorDevice>> RealIndicatorDevice(Q_RealIndicator query) =>
        Task.FromResult(db.Real<IndicatorDevice>(query).ToPagedList(query.PageIndex, query.PageSize));

    public Task<DeviceTotal> DeviceStatusStatics(IndicatorStatusStatic search) =>
        Task.FromResult(new DeviceTotal().Count(db.Real<IndicatorDevice>(search).Select(d => d.State)));

    public Task<PagedList<AlarmStatic>> GetAlarmStatic(Q_AlarmStatic query)
    {
        // Maps each visible device code to its area; ToDictionary requires the codes to be unique.
        var areas = db.Devices(query.DeviceType, query.UserID, query.UserAccess).ToDictionary(d => d.Code, d => d.BelongArea);
        // Missing dates default to midnight today through now.
        DateTime from = Time(query.DateFrom, DateTime.Today), to = Time(query.DateTo, DateTime.Now);
        // Only the codes of matching alarms are loaded. They are then grouped by area in memory
        // and ordered by count, largest first.
        return Task.FromResult(db.AlarmRecord.Where(a => areas.Keys.Contains(a.DeviceCode) && a.AlarmTime >= from && a.AlarmTime <= to).Select(a => a.DeviceCode).ToList()
            .GroupBy(c => areas[c]).Select(g => new AlarmStatic { Area = g.Key, Count = g.Count() }).OrderByDescending(a => a.Count).ToPagedList(query.PageIndex, query.PageSize));
    }
}

public class PipeManageService(BaseDBContext db) : IPipeManageService
{
    /// <summary>
    /// Delegates to MobileDeviceService over the same context, so the result is the same paged
    /// IndicatorDevice list.
    /// </summary>
    public async Task<object> GetRealPressureInfo(Q_Pressure query) => await new MobileDeviceService(db).RealIndicatorDevice(query);

    // Bands 0.1 wide
    static List<PressureStaticResult> Bands(IEnumerable<IndicatorDevice> devs) => devs.GroupBy(d => d.Value == null ? "无数据" : $"{Math.Floor(d.Value.Value * 10) / 10:0.0}-{Math.Floor(d.Value.Value * 10) / 10 + .1:0.0}")
        .OrderBy(g => g.Key).Select(g => new PressureStaticResult { Band = g.Key, Count = g.Count() }).ToList();

    /// <summary>
    /// A value of 0.37 floors to 0.3 and lands in band "0.3-0.4", and devices with no value go to
    /// 无数据. Bands are ordered by their text key.
    /// </summary>
    public Task<List<PressureStaticResult>> GetRealPressureStaticResult(RealPressureParam query) => Task.FromResult(Bands(db.Real<IndicatorDevice>(query)));

    /// <summary>
    /// For each area, Text joins its bands as "band：count台", separated by a full-width semicolon.
    /// </summary>
    public Task<PagedList<PressureStaticM>> GetPressureStaticList(Q_PressureStatic q) => Task.FromResult(db.Real<IndicatorDevice>(q).GroupBy(d => d.BelongArea)
        .Select(g => new PressureStaticM { Area = g.Key, Count = g.Count(), Text = string.Join("；", Bands(g).Select(b => $"{b.Band}：{b.Count}台")) }).ToPagedList(q.PageIndex, q.PageSize));
}

public class PredictionService(BaseDBContext db) : IPredictionService
{
    /// <summary>
    /// Builds one forecast per visible device, covering now to 23 hours ahead.
    /// </summary>
    public Task<PredictIntelligent> GetIntelligentPredict(Q_Predict q) =>
        Task.FromResult(new PredictIntelligent { Devices = db.Codes(q.DeviceType, q.UserID, q.UserAccess).Select(c => db.Forecast(c, q.SensorName, DateTime.Now, DateTime.Now.AddHours(23), q.Days)).ToList() });

    /// <summary>
    /// The name and state filters run in memory on Real's results; a null filter matches all.
    /// </summary>
    public Task<IEnumerable<RealDeviceM>> GetRealDeviceList(string deviceType, string sensorName, int userId, bool userAccess, string deviceName, string status) =>
        Task.FromResult(db.Real<RealDeviceM>(new() { DeviceType = deviceType, SensorName = sensorName, UserID = userId, UserAccess = userAccess }).Where(d => (deviceName == null || d.DeviceName.Contains(deviceName)) && (status == null || d.State == status)));

    /// <summary>
    /// The range defaults to midnight today through now.
    /// </summary>
    public Task<List<PredictDto>> GetPredictCurve(Q_PredictCurve q) => Task.FromResult(db.Forecast(q.DeviceCode, q.SensorName, Time(q.DateFrom, DateTime.Today), Time(q.DateTo, DateTime.Now), q.Days).List);
}

public class UnifiedAccessService(BaseDBContext db) : IUnifiedAccessService
{
    T Count<T>(string type, IEnumerable<string> codes) where T : VmsDevices, new()
    {
        var n = db.OnlineCodes(codes).Count;
        // Offline is the total minus the codes OnlineCodes reports as online.
        return new T { Type = type, Total = codes.Count(), Online = n, Offline = codes.Count() - n };
    }

    public Task<IotDevices> GetIotDevieSum(int userID, bool userAccess)
    {
        var codes = db.Codes(null, userID, userAccess);
        var sum = Count<IotDevices>(null, codes);
        // Uses distinct type and device pairs from the receive logs, so a device that logged under
        // several types counts once in each.
        sum.Types = db.DeviceReceiveLog.Where(l => codes.Contains(l.DeviceCode)).Select(l => new { l.Type, l.DeviceCode }).Distinct().ToList()
            .GroupBy(l => l.Type).Select(g => Count<VmsDevices>(g.Key, g.Select(l => l.DeviceCode))).ToList();
        return Task.FromResult(sum);
    }

    /// <summary>
    /// TodayValues counts history rows since midnight today.
    /// </summary>
    public Task<PlatformSum> GetPlatformSum() => Task.FromResult(new PlatformSum { Devices = db.PandaDevice.Count(), Indicators = db.DeviceSensor.Count(), TodayValues = db.SensorHistory.Count(h => h.Time >= DateTime.Today) });

    /// <summary>
    /// Video devices are those whose type name contains 视频, keyed by code.
    /// </summary>
    Dictionary<string, string> Video(int userID, bool userAccess) => db.Devices(null, userID, userAccess).Where(d => d.DeviceType.Contains("视频")).ToDictionary(d => d.Code, d => d.Name);

    public Task<List<VmsLog>> GetVmsList(int userID, bool userAccess)
    {
        var v = Video(userID, userAccess);
        var from = DateTime.Now.AddDays(-1);
        // Returns logs from the last 24 hours, newest first, each labelled with its device name.
        return Task.FromResult(db.DeviceReceiveLog.Where(l => v.Keys.Contains(l.DeviceCode) && l.Time >= from).OrderByDescending(l => l.Time).ToList()
            .Select(l => l.As<VmsLog>().With(x => x.DeviceName = v[l.DeviceCode])).ToList());
    }

    public Task<VmsDevices> GetVmsStatic(int userID, bool userAccess) => Task.FromResult(Count<VmsDevices>("视频", Video(userID, userAccess).Keys));

    // CPU from two samples of /proc/stat; sizes in GB
    public PerformaceMonitor PerformanceMonitoring()
    {
        // The first line of /proc/stat is the aggregate cpu line. The label is skipped and the
        // rest are parsed as cumulative tick counters.
        static long[] Cpu() => File.ReadLines("/proc/stat").First().Split(' ', StringSplitOptions.RemoveEmptyEntries).Skip(1).Select(long.Parse).ToArray();
        var a = Cpu();
        // Blocks the calling thread for 200 ms so that the two samples differ.
        Task.Delay(200).Wait();
        var d = Cpu().Zip(a, (x, y) => x - y).ToArray();
        // meminfo sizes are in kB, so dividing by 1048576 gives GB.
        var m = File.ReadLines("/proc/meminfo").Select(l => l.Split(':')).ToDictionary(l => l[0], l => Math.Round(long.Parse(l[1].Trim().Split(' ')[0]) / 1048576.0, 2));
        var disk = new DriveInfo("/");
        const double G = 1 << 30;
        // Fields 3 and 4 of the deltas are idle and iowait. With 1000 ticks elapsed and 750 of
        // them idle, Cpu is 25.00. Max(1, …) prevents division by zero when no ticks elapsed.
        return new PerformaceMonitor { Cpu = Math.Round(100 - 100.0 * (d[3] + d[4]) / Math.Max(1, d.Sum()), 2), MemoryTotal = m["MemTotal"], MemoryUsed = Math.Round(m["MemTotal"] - m["MemAvailable"], 2),
            DiskTotal = Math.Round(disk.TotalSize / G, 2), DiskUsed = Math.Round((disk.TotalSize - disk.TotalFreeSpace) / G, 2) };
    }

    public Task<PagedList<DeviceReceiveLog>> GetDeviceReciveLog(string type, string subclass, DateTime? dateFrom, DateTime? dateTo, string name, int userID, bool userAccess, int pageIndex, int pageSize)
    {
        var codes = db.Codes(null, userID, userAccess, name);
        // Codes are first narrowed by name, and every other null filter is skipped.
        return Task.FromResult(db.DeviceReceiveLog.Where(l => codes.Contains(l.DeviceCode) && (type == null || l.Type == type) && (subclass == null || l.Subclass == subclass)
            && (dateFrom == null || l.Time >= dateFrom) && (dateTo == null || l.Time <= dateTo)).OrderByDescending(l => l.Time).ToPagedList(pageIndex, pageSize));
    }

    /// <summary>
    /// Lists each log type with its distinct subclasses.
    /// </summary>
    public Task<List<LogSelect>> GetLogSelect() => Task.FromResult(db.DeviceReceiveLog.Select(l => new { l.Type, l.Subclass }).Distinct().ToList()
        .GroupBy(l => l.Type).Select(g => new LogSelect { Type = g.Key, Subclasses = g.Select(l => l.Subclass).ToList() }).ToList());
}

public class WaterWorksService(BaseDBContext db) : IWaterWorksService
{
    public Task<WaterLoss> GetWaterLossStatic(Q_WaterWorks q)
    {
        var codes = db.Codes(q.DeviceType, q.UserID, q.UserAccess);
        DateTime from = Time(q.DateFrom, DateTime.Today), to = Time(q.DateTo, DateTime.Now);
        double i = db.Rise(codes, q.InFlowName, from, to).Values.Sum(), o = db.Rise(codes, q.OutFlowName, from, to).Values.Sum();
        // Loss is the inflow rise minus the outflow rise: 1000 in and 850 out give Loss 150 and
        // LossRate 15.00. With no inflow the rate is 0.
        return Task.FromResult(new WaterLoss { InWater = i, OutWater = o, Loss = Math.Round(i - o, 4), LossRate = i > 0 ? Math.Round((i - o) / i * 100, 2) : 0 });
    }
}
