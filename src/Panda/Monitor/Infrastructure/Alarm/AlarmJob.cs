using System.Threading;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Panda.Monitor.Infrastructure;

// 数据库报警任务：每10秒以启用的策略检查全部实时值；Trigger：写入实时值时即检查
public class AlarmJob(IServiceScopeFactory scopes) : BackgroundService
{
    public static bool Running, Trigger = true;
    private static IServiceScopeFactory _scopes;

    protected override async Task ExecuteAsync(CancellationToken token)
    {
        (_scopes, Running) = (scopes, true);
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
        while (await timer.WaitForNextTickAsync(token))
            try { if (Running) Check(db => db.DeviceSensor.AsNoTracking().ToList()); } catch (Exception) { }
    }

    public static void Check(Func<BaseDBContext, List<DeviceSensor>> sensors)
    {
        using var scope = _scopes.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<BaseDBContext>();
        db.CheckAlarms(sensors(db));
    }
}

public class AlarmTrigger : SaveChangesInterceptor
{
    public override int SavedChanges(SaveChangesCompletedEventData data, int result)
    {
        var sensors = data.Context.ChangeTracker.Entries<DeviceSensor>().Select(e => e.Entity).ToList();
        if (AlarmJob.Trigger && sensors.Count > 0) AlarmJob.Check(db => sensors);
        return result;
    }

    public override ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData data, int result, CancellationToken token = default) => new(SavedChanges(data, result));
}

// 报警规则（启用的策略）与报警查询
public static class AlarmRules
{
    public static string[] Split(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    public static DateTime? Time(string s) => DateTime.TryParse(s, out var t) ? t : null;

    public static string LevelText(int level) => level switch { 0 => "正常", 1 => "低风险", 2 => "中风险", _ => "高风险" };

    // 逗号分隔的筛选值，空或含“全部”时不筛选
    public static string[] Pick(string s) => Split(s).Contains("全部") ? Array.Empty<string>() : Split(s);

    // 权限内的报警；current：true未结束，false已结束，null全部
    public static IQueryable<AlarmRecord> Alarms(this BaseDBContext db, int userID, bool userAccess, bool? current, DateTime? from = null, DateTime? to = null, string deviceTypes = null)
    {
        var types = Pick(deviceTypes);
        var codes = db.VisibleDevices(userID, userAccess).Select(d => d.Code);
        return db.AlarmRecord.Where(a => codes.Contains(a.DeviceCode) && (current != true || a.EndTime == null) && (current != false || a.EndTime != null)
            && (from == null || a.AlarmTime >= from) && (to == null || a.AlarmTime <= to) && (types.Length == 0 || types.Contains(a.DeviceType)));
    }

    public static bool Out(this AlarmInfoDetail r, double? v) => v > r.UpperLimit || v < r.LowerLimit;

    public static List<(AlarmSchem S, SensorAlarmInfo R)> Started(this BaseDBContext db) => (from s in db.AlarmSchem
        join d in db.AlarmInfoDetail on s.ID equals d.SchemeID
        where s.State
        select new { s, r = new SensorAlarmInfo { ID = d.ID, SchemeID = s.ID, SchemeName = s.Name, SensorName = d.SensorName, TagName = d.TagName, UpperLimit = d.UpperLimit, LowerLimit = d.LowerLimit, Level = d.Level, AlarmType = d.AlarmType, Message = d.Message } })
        .AsEnumerable().Select(x => (x.s, x.r)).ToList();

    // 覆盖设备的规则：同设备类型，策略未限设备与分组，或列出该设备或其所在分组
    public static List<(string Code, AlarmSchem S, SensorAlarmInfo R)> Rules(this BaseDBContext db, IEnumerable<string> codes)
    {
        var list = codes.Distinct().ToList();
        var groups = (from g in db.DeviceAccessGroup join d in db.DeviceAccessDevice on g.ID equals d.GroupID where list.Contains(d.DeviceCode) select new { g.Name, d.DeviceCode }).ToList();
        return (from x in db.Started()
                from p in db.PandaDevice.Where(d => list.Contains(d.Code)).ToList()
                let c = Split(x.S.DeviceCodes)
                let n = Split(x.S.GroupNames)
                where x.S.DeviceType == p.DeviceType && (c.Length + n.Length == 0 || c.Contains(p.Code) || groups.Any(g => g.DeviceCode == p.Code && n.Contains(g.Name)))
                select (p.Code, x.S, x.R)).ToList();
    }

    public static void CheckAlarms(this BaseDBContext db, List<DeviceSensor> sensors)
    {
        var rules = db.Rules(sensors.Select(s => s.DeviceCode));
        var codes = sensors.Select(s => s.DeviceCode).ToList();
        var open = db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).ToList();
        foreach (var s in sensors)
        {
            var own = rules.FindAll(r => r.Code == s.DeviceCode && r.R.SensorName == s.Name);
            var (_, sc, r) = own.Where(r => r.R.Out(s.Value)).OrderBy(r => -r.R.Level).FirstOrDefault();
            var alarm = open.FirstOrDefault(a => a.DeviceCode == s.DeviceCode && a.SensorName == s.Name);
            if (alarm != null && r == null && own.Count > 0) alarm.EndTime = DateTime.Now;
            if (alarm == null && r != null)
                db.AlarmRecord.Add(new AlarmRecord { DeviceCode = s.DeviceCode, DeviceType = sc.DeviceType, SensorName = s.Name, Level = r.Level, Type = r.AlarmType ?? sc.AlarmType, Content = r.Message ?? s.Name + "超限", Value = s.Value, AlarmTime = DateTime.Now });
        }
        db.SaveChanges();
    }
}
