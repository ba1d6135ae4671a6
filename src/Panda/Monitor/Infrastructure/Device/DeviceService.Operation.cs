/*
 * Serves device operation views: control rights and counts, monthly supply and energy from
 * cumulative meters, indicator states against quota limits, run periods and starts, fault, repair
 * and maintenance history, attribute updates, notices with read tracking, user menus, and pump and
 * trigger logs. Runs turns ordered history into on/off segments. Logged applies Runs, or another
 * pairing, per device and sensor over the whole filtered history before trimming to the requested
 * span.
 */
namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public async Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList(DeviceCheckedSearch s)
    {
        // Rights are loaded first, so the per-device selector filters a list in memory instead of
        // issuing a query per device.
        var rights = await IOTPlatformService.Rights(_db, s.UserID).ToListAsync();
        return IOTPlatformService.ControlPage<DeviceCheckedModel>(_db, _db.Devices(s.DeviceType, s.UserID, s.UserAccess, s.QueryInfo), s.PageIndex, s.PageSize,
            d => rights.Where(r => r.DeviceCode == d.Code).Select(r => r.SensorName));
    }

    /// <summary>
    /// An ID of 0 saves a new right; any other ID edits.
    /// </summary>
    public Task SaveControlRole(ControlRole control) => IOTPlatformService.SaveRight(_db, control.ID == 0 ? "add" : "edit", control);

    public async Task<AuthTotal> GetDeviceAuthTotal(bool IsUser, int UserId)
    {
        // When IsUser is false, UserId is used as a controller group ID.
        var rights = IsUser ? IOTPlatformService.Rights(_db, UserId) : _db.ControllerConf.Where(c => c.GroupID == UserId);
        // A device is counted once per type even when it has several rights.
        var types = (await _db.PandaDevice.Where(d => rights.Any(r => r.DeviceCode == d.Code)).ToListAsync()).CountBy(d => d.DeviceType).ToDictionary();
        return new AuthTotal { Total = types.Values.Sum(), Types = types };
    }

    public async Task<OperationalAnalysis> GetDeviceOperationalAnalysis(string deviceType, string deviceCode)
    {
        // m is the first day of the current month. History back to two months before m is loaded,
        // so last month has a prior reading.
        var m = DateTime.Today.AddDays(1 - DateTime.Today.Day);
        var his = await _db.SensorHistory.Where(h => h.DeviceCode == deviceCode && h.Time >= m.AddMonths(-2)).OrderBy(h => h.Time).ToListAsync();
        // 各表累计值在月初前的末值之差（无更早值时取首值）之和
        static double At(IEnumerable<SensorHistory> v, DateTime t) => (v.LastOrDefault(h => h.Time < t) ?? v.FirstOrDefault())?.Value ?? 0;
        // month 0 is the last reading before next month's start minus the last reading before m;
        // month -1 is one month earlier. Example: a meter last read 100 before m and 130 now gives
        // 30. Matching meters are summed.
        double Use(string kind, int month) => his.Where(h => h.SensorName.Contains(kind)).GroupBy(h => h.SensorName).Sum(v => At(v, m.AddMonths(month + 1)) - At(v, m.AddMonths(month)));
        return new OperationalAnalysis { ThisSupply = Use("累计流量", 0), ThisEnergy = Use("累计电量", 0), LastSupply = Use("累计流量", -1), LastEnergy = Use("累计电量", -1) };
    }

    public async Task<List<OperationMonitor>> GetDeviceOperationMonitor(string deviceCode, string deviceType, int versionId)
    {
        var now = Sensors(deviceCode);
        // A quota without a current sensor gets an empty placeholder, so it reports "无数据". A null
        // MinValue or MaxValue makes that comparison false, so a missing limit never flags a
        // value.
        return (await _db.Quotas<Quota>(deviceType, versionId, false).ToListAsync()).GroupBy(c => c.Type).Select(g => new OperationMonitor
        {
            Type = g.Key,
            Sensors = g.Select(c => (now.FirstOrDefault(s => s.Name == c.Name) ?? new DeviceSensor { DeviceCode = deviceCode, Name = c.Name, Unit = c.Unit }).As<SensorState>()
                .With(x => x.State = x.Value == null ? "无数据" : x.Value < c.MinValue ? "偏低" : x.Value > c.MaxValue ? "偏高" : "正常")).ToList()
        }).ToList();
    }

    public async Task<List<OperatingCondition>> GetDeviceOperatingCondition(string deviceCode, string deviceType)
    {
        var from = DateTime.Now.AddDays(-30);
        var his = await _db.SensorHistory.Where(h => h.DeviceCode == deviceCode && h.Time >= from).OrderBy(h => h.Time).ToListAsync();
        var alarms = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && a.AlarmTime >= from).Select(a => a.SensorName).ToListAsync();
        return Sensors(deviceCode).Select(s => s.Name).Select(n =>
        {
            var runs = Runs(his.Where(h => h.SensorName == n)).ToList();
            // StartCount is the number of run segments in the 30 days, so a run already on at the
            // window start counts as one start. RunMinutes are summed and converted to hours.
            return new OperatingCondition { SensorName = n, RunHours = Math.Round(runs.Sum(r => r.RunMinutes) / 60, 2), StartCount = runs.Count, AlarmCount = alarms.Count(a => a == n) };
        }).ToList();
    }

    // 运行段：值大于0起至不大于0止，末尾的null结束仍在运行的一段
    private static IEnumerable<PumpLogModel> Runs(IEnumerable<SensorHistory> rows)
    {
        PumpLogModel on = null;
        foreach (var h in rows.Append(null))
            if (h?.Value > 0 && on == null) on = h.As<PumpLogModel>();
            else if (!(h?.Value > 0) && on != null)
            {
                on.StopTime = h?.Time;
                // A run still open at the end has a null StopTime and is measured up to now.
                // Example: on at 08:00 and 0 at 09:30 give 90.0 minutes.
                on.RunMinutes = Math.Round(((h?.Time ?? DateTime.Now) - on.Time).TotalMinutes, 1);
                yield return on;
                on = null;
            }
    }

    public async Task<FaultRepairModel> GetFaultRepairMaintenance(string deviceCode, DateTime? startDate, DateTime? endDate)
    {
        // A null start or end date leaves that side open: a comparison with null is false, so its
        // negation is true.
        var alarms = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && !(a.AlarmTime < startDate) && !(a.AlarmTime > endDate)).OrderByDescending(a => a.AlarmTime).ToListAsync();
        // A lookup returns an empty sequence for an absent key, so the "维修" and "保养" reads need no
        // check.
        var events = (await Events(deviceCode).Where(e => !(e.Time < startDate) && !(e.Time > endDate)).ToListAsync()).ToLookup(e => e.Type);
        var orders = await _db.RepairOrder.Where(o => o.DeviceCode == deviceCode && !(o.CreateTime < startDate) && !(o.CreateTime > endDate)).Select(o => new DeviceLifeCycle { DeviceCode = o.DeviceCode, Type = "维修", Content = o.Content, Time = o.CreateTime }).ToListAsync();
        // Repairs are lifecycle events of type "维修" followed by repair orders; the two parts are
        // not re-sorted together.
        return new FaultRepairModel { Alarms = alarms, Repairs = events["维修"].Concat(orders).ToList(), Maintains = events["保养"].ToList() };
    }

    private IQueryable<DeviceLifeCycle> Events(string deviceCode) => _db.DeviceLifeCycle.Where(e => e.DeviceCode == deviceCode).OrderByDescending(e => e.Time);

    public Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList(string deviceCode) => Events(deviceCode).ToListAsync();

    public async Task<JSONResult.Status> UpdateStationAttribute(StationAttribute data)
    {
        var device = await _db.PandaDevice.FirstOrDefaultAsync(d => d.Code == data.DeviceCode);
        if (device == null) return new() { statusCode = "0001", errMsg = $"设备{data.DeviceCode}不存在" };
        // A null Fields dictionary changes nothing. Each key is mapped to a device field through
        // DeviceFields.
        foreach (var f in data.Fields ?? new()) DeviceFields.Set(device, DeviceFields.Field(f.Key), f.Value);
        await _db.SaveChangesAsync();
        return new();
    }

    public async Task<List<NoticeModel>> GetNoticeList() => (await _db.Notice.OrderByDescending(n => n.Time).Select(n => new { n, Count = _db.NoticeRead.Count(r => r.NoticeID == n.ID) }).ToListAsync())
        .Select(x => x.n.With(n => n.ReadCount = x.Count)).ToList();

    public async Task<NoticeInfo> GetNoticeInfo(int id, int userId)
    {
        // FirstAsync throws when no notice has the ID, before any read row is written.
        await _db.Notice.FirstAsync(n => n.ID == id);
        // A read row is added once per user. The list is reloaded afterwards, so ReadCount already
        // includes this read.
        if (!await _db.NoticeRead.AnyAsync(r => r.NoticeID == id && r.UserID == userId)) await _db.Save(new NoticeRead { NoticeID = id, UserID = userId });
        return (await GetNoticeList()).First(n => n.ID == id).As<NoticeInfo>();
    }

    public async Task SetUserMenuList(UserMenuModel model)
    {
        // A user without a row gets a new one from GetUserMenuList, which Save receives the same
        // way as an existing row.
        var row = await GetUserMenuList(model.UserId);
        row.Menus = model.Menus;
        await _db.Save(row);
    }

    public async Task<UserMenuModel> GetUserMenuList(int userId) => await _db.UserMenu.FirstOrDefaultAsync(m => m.UserId == userId) ?? new UserMenuModel { UserId = userId };

    /// <summary>
    /// Pump logs pair history of sensors whose name contains "运行状态" into runs, with StopTime as
    /// each run's end.
    /// </summary>
    public Task<PagedList<PumpLogModel>> GetPumpLogList(PumpLogSearch s) => Logged(s, _db.SensorHistory.Where(h => h.SensorName.Contains("运行状态")), Runs, p => p.StopTime);

    private static (DateTime, DateTime) Span(OperationLogSearch s) => (HistoryData.Time(s.StartTime), HistoryData.Time(s.EndTime, DateTime.MaxValue));

    // 在全部历史上配对，留下与时段相交的
    private async Task<PagedList<T>> Logged<T>(PumpLogSearch s, IQueryable<SensorHistory> rows, Func<IEnumerable<SensorHistory>, IEnumerable<T>> pair, Func<T, DateTime?> end) where T : SensorHistory
    {
        // Pairing over all history gives runs that started before from their true start. A result
        // is kept if it starts by to and its end is null or not before from.
        var (from, to) = Span(s);
        return (await rows.Where(h => (s.DeviceCode == null || h.DeviceCode == s.DeviceCode) && (s.SensorName == null || h.SensorName == s.SensorName)
            && (s.DeviceType == null || _db.PandaDevice.Any(d => d.Code == h.DeviceCode && d.DeviceType == s.DeviceType))).OrderBy(h => h.Time).ToListAsync())
            .GroupBy(h => (h.DeviceCode, h.SensorName)).SelectMany(pair).Where(p => !(p.Time > to) && !(end(p) < from)).OrderByDescending(p => p.Time).ToPagedList(s.PageIndex, s.PageSize);
    }

    public Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog(OperationLogSearch s)
    {
        var (from, to) = Span(s);
        return Task.FromResult(_db.RemoteOperationLog.Where(l => (s.DeviceCode == null || l.DeviceCode == s.DeviceCode) && !(l.OperateTime < from) && !(l.OperateTime > to))
            .OrderByDescending(l => l.OperateTime).ToPagedList(s.PageIndex, s.PageSize));
    }

    private IQueryable<DeviceIndicatorConfig> Triggers(string deviceType) => _db.DeviceIndicatorConfig.Where(c => c.DeviceType == deviceType && c.Type == "状态");

    public Task<List<DeviceRunLog>> GetTriggerIndicator(string deviceType) => Triggers(deviceType).Select(c => c.As<DeviceRunLog>()).ToListAsync();

    public Task<PagedList<DeviceRunLogs>> GetTiggerLog(DeviceRunLogSearch s)
    {
        var names = Triggers(s.DeviceType).Select(c => c.Name);
        // A trigger log row is each point whose value differs from the previous point of the same
        // device and sensor, with LastValue set to that previous value. The first point never
        // logs. Its end is its own time, so only changes inside the span remain.
        return Logged(s, _db.SensorHistory.Where(h => names.Contains(h.SensorName)), g => g.Zip(g.Skip(1)).Where(p => p.First.Value != p.Second.Value)
            .Select(p => p.Second.As<DeviceRunLogs>().With(x => x.LastValue = p.First.Value)), x => x.Time);
    }
}
