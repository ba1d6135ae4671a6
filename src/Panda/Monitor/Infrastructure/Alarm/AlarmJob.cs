using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 数据库报警任务：定时以启用的报警策略检查实时值
    /// </summary>
    public class AlarmJob : BackgroundService
    {
        public static bool Running, Trigger = true;
        private static IServiceScopeFactory _scopes;

        public AlarmJob(IServiceScopeFactory scopes) => _scopes = scopes;

        protected override async Task ExecuteAsync(CancellationToken token)
        {
            Running = true;
            using var timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
            while (await timer.WaitForNextTickAsync(token))
            {
                try
                {
                    if (Running) Run(db => db.CheckAlarms(db.DeviceSensor.AsNoTracking().ToList()));
                }
                catch (Exception) { }
            }
        }

        public static void Run(Action<BaseDBContext> work)
        {
            using var scope = _scopes.CreateScope();
            work(scope.ServiceProvider.GetRequiredService<BaseDBContext>());
        }
    }

    /// <summary>
    /// 写入实时值时的报警检查（触发器）
    /// </summary>
    public class AlarmTrigger : SaveChangesInterceptor
    {
        public override int SavedChanges(SaveChangesCompletedEventData eventData, int result)
        {
            var sensors = eventData.Context.ChangeTracker.Entries<DeviceSensor>().Select(e => e.Entity).ToList();
            if (AlarmJob.Trigger && sensors.Count > 0) AlarmJob.Run(db => db.CheckAlarms(sensors));
            return result;
        }

        public override ValueTask<int> SavedChangesAsync(SaveChangesCompletedEventData eventData, int result, CancellationToken token = default) =>
            new ValueTask<int>(SavedChanges(eventData, result));
    }

    /// <summary>
    /// 报警规则：启用的策略对设备指标的限值
    /// </summary>
    public static class AlarmRules
    {
        public static string[] Split(string s) => (s ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public static bool Out(this AlarmInfoDetail r, double? v) => v > r.UpperLimit || v < r.LowerLimit;

        public static List<(AlarmSchem S, SensorAlarmInfo R)> Started(this BaseDBContext db) =>
            (from s in db.AlarmSchem
             join d in db.AlarmInfoDetail on s.ID equals d.SchemeID
             where s.State
             select new { s, r = new SensorAlarmInfo { ID = d.ID, SchemeID = s.ID, SchemeName = s.Name, SensorName = d.SensorName, TagName = d.TagName, UpperLimit = d.UpperLimit, LowerLimit = d.LowerLimit, Level = d.Level, AlarmType = d.AlarmType, Message = d.Message } })
            .AsEnumerable().Select(x => (x.s, x.r)).ToList();

        /// <summary>
        /// 覆盖各设备的规则：同设备类型，且策略未限设备与分组、或列出该设备、或列出其所在分组
        /// </summary>
        public static List<(string Code, AlarmSchem S, SensorAlarmInfo R)> Rules(this BaseDBContext db, IEnumerable<string> codes)
        {
            var list = codes.Distinct().ToList();
            var devices = db.PandaDevice.Where(d => list.Contains(d.Code)).ToList();
            var groups = (from g in db.DeviceAccessGroup join d in db.DeviceAccessDevice on g.ID equals d.GroupID where list.Contains(d.DeviceCode) select new { g.Name, d.DeviceCode }).ToList();
            return (from x in db.Started()
                    from p in devices
                    let c = Split(x.S.DeviceCodes)
                    let n = Split(x.S.GroupNames)
                    where x.S.DeviceType == p.DeviceType && (c.Length + n.Length == 0 || c.Contains(p.Code) || groups.Any(g => g.DeviceCode == p.Code && n.Contains(g.Name)))
                    select (p.Code, x.S, x.R)).ToList();
        }

        /// <summary>
        /// 实时值超限开报警，恢复则结束报警
        /// </summary>
        public static void CheckAlarms(this BaseDBContext db, List<DeviceSensor> sensors)
        {
            var rules = db.Rules(sensors.Select(s => s.DeviceCode));
            var codes = sensors.Select(s => s.DeviceCode).Distinct().ToList();
            var open = db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).ToList();
            foreach (var s in sensors)
            {
                var hit = rules.Where(r => r.Code == s.DeviceCode && r.R.SensorName == s.Name && r.R.Out(s.Value)).OrderByDescending(r => r.R.Level).FirstOrDefault();
                var alarm = open.FirstOrDefault(a => a.DeviceCode == s.DeviceCode && a.SensorName == s.Name);
                if (alarm != null && hit.R == null) alarm.EndTime = DateTime.Now;
                if (alarm == null && hit.R != null)
                    db.AlarmRecord.Add(new AlarmRecord { DeviceCode = s.DeviceCode, DeviceType = hit.S.DeviceType, SensorName = s.Name, Level = hit.R.Level, Type = hit.R.AlarmType ?? hit.S.AlarmType, Content = hit.R.Message ?? s.Name + "超限", Value = s.Value, AlarmTime = DateTime.Now });
            }
            db.SaveChanges();
        }
    }
}
