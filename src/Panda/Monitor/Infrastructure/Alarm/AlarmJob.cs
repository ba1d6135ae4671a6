/*
 * Runs alarm evaluation: a hosted loop calls Check every 10 seconds, and Check compares the sensor
 * values against the enabled alarm rules. It opens records for values out of range and closes
 * records whose values have returned. Running and Trigger are static so that AlarmService can read
 * or clear them. Check depends on _scopes, which ExecuteAsync sets, so calling Check before the
 * service has started fails. AlarmRules holds the shared filters for visible devices, alarm
 * windows and rule resolution that the alarm service also uses.
 */
using System.Threading;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Panda.Monitor.Infrastructure;

public class AlarmJob(IServiceScopeFactory scopes) : BackgroundService
{
    /// <summary>
    /// Running gates each tick, and AlarmService sets it to false to pause checking.
    /// </summary>
    public static bool Running, Trigger = true;
    private static IServiceScopeFactory _scopes;

    protected override async Task ExecuteAsync(CancellationToken token)
    {
        (_scopes, Running) = (scopes, true);
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
        while (await timer.WaitForNextTickAsync(token))
            try { if (Running) Check(null); } catch { }
    }

    // sensors null: every current value
    public static void Check(List<DeviceSensor> sensors)
    {
        // Each check gets a fresh scope and its own database context, because the background
        // service outlives any request scope.
        using var scope = _scopes.CreateScope();
        scope.ServiceProvider.GetRequiredService<BaseDBContext>().CheckAlarms(sensors);
    }
}

public static class AlarmRules
{
    /// <summary>
    /// A null or unparseable string gives null, which callers treat as no bound.
    /// </summary>
    public static DateTime? Time(string s) => DateTime.TryParse(s, out var t) ? t : null;

    /// <summary>
    /// Any value other than 0, 1 or 2, including negatives, falls to the last label.
    /// </summary>
    public static string LevelText(int level) => level switch { 0 => "正常", 1 => "低风险", 2 => "中风险", _ => "高风险" };

    // 含“全部”时不筛选
    public static List<string> Pick(string s) => HistoryData.Split(s) is var l && l.Contains("全部") ? [] : l;

    /// <summary>
    /// An empty type list keeps every device visible to the user.
    /// </summary>
    public static IQueryable<PandaDevice> DevicesOfTypes(this BaseDBContext db, int userID, bool userAccess, string deviceTypes)
    {
        var types = Pick(deviceTypes);
        return db.VisibleDevices(userID, userAccess).Where(d => types.Count == 0 || types.Contains(d.DeviceType));
    }

    // current: true open, false ended, null all
    public static IQueryable<AlarmRecord> Alarms(this BaseDBContext db, int userID, bool userAccess, bool? current, DateTime? from = null, DateTime? to = null, string deviceTypes = null)
    {
        var codes = db.DevicesOfTypes(userID, userAccess, deviceTypes).Select(d => d.Code);
        // Both time bounds are inclusive and apply to AlarmTime.
        return db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && (current != true || a.EndTime == null) && (current != false || a.EndTime != null)
            && (from == null || a.AlarmTime >= from) && (to == null || a.AlarmTime <= to));
    }

    /// <summary>
    /// A null value, or a null limit, makes that comparison false. Example: limits 10 to 50 with
    /// value 55 give true; value null gives false.
    /// </summary>
    public static bool Out(this AlarmInfoDetail r, double? v) => v > r.UpperLimit || v < r.LowerLimit;

    /// <summary>
    /// Pairs each enabled scheme with each of its detail rows. Each copied rule carries the scheme
    /// name.
    /// </summary>
    public static List<(AlarmSchem S, SensorAlarmInfo R)> Started(this BaseDBContext db) =>
        (from s in db.AlarmSchem join d in db.AlarmInfoDetail on s.ID equals d.SchemeID where s.State select new { s, d }).AsEnumerable()
        .Select(x => (x.s, x.d.As<SensorAlarmInfo>().With(r => r.SchemeName = x.s.Name))).ToList();

    // a scheme naming no devices or groups covers its whole device type
    public static List<(string Code, AlarmSchem S, SensorAlarmInfo R)> Rules(this BaseDBContext db, IList<string> codes)
    {
        // Devices and their access-group names are loaded once and matched in memory against every
        // enabled rule.
        var devices = db.PandaDevice.Where(d => codes.Contains(d.Code)).ToList();
        var groups = (from g in db.DeviceAccessGroup join d in db.DeviceAccessDevice on g.ID equals d.GroupID where codes.Contains(d.DeviceCode) select new { g.Name, d.DeviceCode }).ToList();
        // Yields one row per device and rule pair. Example: a scheme for a device type that names
        // only group G1 applies to devices of that type linked to G1.
        return (from x in db.Started()
                from p in devices
                let c = HistoryData.Split(x.S.DeviceCodes)
                let n = HistoryData.Split(x.S.GroupNames)
                where x.S.DeviceType == p.DeviceType && (c.Count + n.Count == 0 || c.Contains(p.Code) || groups.Any(g => g.DeviceCode == p.Code && n.Contains(g.Name)))
                select (p.Code, x.S, x.R)).ToList();
    }

    public static void CheckAlarms(this BaseDBContext db, List<DeviceSensor> sensors)
    {
        // A null list loads every sensor without tracking.
        sensors ??= db.DeviceSensor.AsNoTracking().ToList();
        var rules = db.Rules(sensors.Select(s => s.DeviceCode).ToArray());
        // Open records are tracked, so setting EndTime on one is saved by SaveChanges.
        var open = db.AlarmRecord.Where(a => a.EndTime == null).ToList();
        foreach (var s in sensors)
        {
            var own = rules.FindAll(r => r.Code == s.DeviceCode && r.R.SensorName == s.Name);
            // The violated rule with the highest level wins. If no rule is violated, the default
            // tuple leaves r null.
            var (_, sc, r) = own.Where(r => r.R.Out(s.Value)).OrderBy(r => -r.R.Level).FirstOrDefault();
            var alarm = open.Find(a => a.DeviceCode == s.DeviceCode && a.SensorName == s.Name);
            // An open alarm is closed only when the value is in range and at least one rule still
            // covers the sensor. A sensor with no rules keeps its alarm open.
            if (alarm != null && r == null && own.Count > 0) alarm.EndTime = DateTime.Now;
            // A new record is added only when none is open for the device and sensor, so a change
            // of level during an open alarm adds nothing. The type and content fall back to the
            // scheme's type and to the sensor name.
            if (alarm == null && r != null)
                db.AlarmRecord.Add(new AlarmRecord { DeviceCode = s.DeviceCode, DeviceType = sc.DeviceType, SensorName = s.Name, Level = r.Level, Type = r.AlarmType ?? sc.AlarmType, Content = r.Message ?? s.Name + "超限", Value = s.Value, AlarmTime = DateTime.Now });
        }
        // A single save stores both the closed and the new records.
        db.SaveChanges();
    }
}
