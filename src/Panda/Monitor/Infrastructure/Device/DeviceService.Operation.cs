using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 设备控制权限、运行页面、故障与生命周期、公告菜单、启停与操作日志
    /// </summary>
    public partial class DeviceService
    {
        public async Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList(DeviceCheckedSearch search)
        {
            var rights = await IOTPlatformService.Rights(_db, search.UserID).ToListAsync();
            var codes = rights.Select(r => r.DeviceCode).ToList();
            var devices = _db.VisibleDevices(search.UserID, search.UserAccess).Where(d => codes.Contains(d.Code) && (string.IsNullOrEmpty(search.DeviceType) || d.DeviceType == search.DeviceType));
            return IOTPlatformService.ControlPage<DeviceCheckedModel>(_db, devices.Match(search.QueryInfo), search.PageIndex, search.PageSize,
                d => rights.Where(r => r.DeviceCode == d.Code).Select(r => r.SensorName));
        }

        public Task SaveControlRole(ControlRole control) => IOTPlatformService.SaveRight(_db, control.ID == 0 ? "add" : "edit", control);

        public async Task<AuthTotal> GetDeviceAuthTotal(bool IsUser, int UserId)
        {
            var rights = IsUser ? IOTPlatformService.Rights(_db, UserId) : _db.ControllerConf.Where(c => c.GroupID == UserId);
            var types = await _db.PandaDevice.Where(d => rights.Any(r => r.DeviceCode == d.Code)).GroupBy(d => d.DeviceType)
                .Select(g => new { g.Key, N = g.Count() }).ToDictionaryAsync(g => g.Key, g => g.N);
            return new AuthTotal { Total = types.Values.Sum(), Types = types };
        }

        public async Task<OperationalAnalysis> GetDeviceOperationalAnalysis(string deviceType, string deviceCode)
        {
            var month = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            var his = await _db.SensorHistory.Where(h => h.DeviceCode == deviceCode && h.Time >= month.AddMonths(-1).AddDays(-1)
                && (h.SensorName.Contains("累计流量") || h.SensorName.Contains("累计电量"))).OrderBy(h => h.Time).ToListAsync();
            double Use(string kind, DateTime from) => his.Where(h => h.SensorName.Contains(kind)).GroupBy(h => h.SensorName).Sum(s =>
            {
                var days = s.GroupBy(h => h.Time.Date).Select(g => (Day: g.Key, V: g.Last().Value ?? 0)).ToList();
                return days.Zip(days.Skip(1), (a, b) => b.Day >= from && b.Day < from.AddMonths(1) ? b.V - a.V : 0).Sum();
            });
            var r = new OperationalAnalysis { ThisSupply = Use("累计流量", month), ThisEnergy = Use("累计电量", month), LastSupply = Use("累计流量", month.AddMonths(-1)), LastEnergy = Use("累计电量", month.AddMonths(-1)) };
            r.ThisUnit = r.ThisSupply > 0 ? Math.Round(r.ThisEnergy / r.ThisSupply, 3) : 0;
            r.LastUnit = r.LastSupply > 0 ? Math.Round(r.LastEnergy / r.LastSupply, 3) : 0;
            return r;
        }

        public async Task<List<OperationMonitor>> GetDeviceOperationMonitor(string deviceCode, string deviceType, int versionId)
        {
            var rows = await (from p in _db.PointAddressEntry
                              where p.VersionID == versionId && p.DeviceType == deviceType
                              join c in _db.DeviceIndicatorConfig.Where(c => c.DeviceType == deviceType) on p.SensorName equals c.Name into cg
                              from c in cg.DefaultIfEmpty()
                              join s in _db.DeviceSensor.Where(s => s.DeviceCode == deviceCode) on p.SensorName equals s.Name into sg
                              from s in sg.DefaultIfEmpty()
                              select new { p.SensorName, c, s }).ToListAsync();
            return rows.GroupBy(r => r.c?.Type).Select(g => new OperationMonitor
            {
                Type = g.Key,
                Sensors = g.Select(r =>
                {
                    var x = (r.s ?? new DeviceSensor { DeviceCode = deviceCode, Name = r.SensorName, Unit = r.c?.Unit }).To<SensorState>();
                    x.State = x.Value == null ? "无数据" : x.Value < r.c?.MinValue ? "偏低" : x.Value > r.c?.MaxValue ? "偏高" : "正常";
                    return x;
                }).ToList()
            }).ToList();
        }

        public async Task<List<OperatingCondition>> GetDeviceOperatingCondition(string deviceCode, string deviceType)
        {
            var from = DateTime.Now.AddDays(-30);
            var his = await _db.SensorHistory.Where(h => h.DeviceCode == deviceCode && h.Time >= from).OrderBy(h => h.Time).ToListAsync();
            var alarms = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && a.AlarmTime >= from).Select(a => a.SensorName).ToListAsync();
            return (await _db.DeviceSensor.Where(s => s.DeviceCode == deviceCode).Select(s => s.Name).ToListAsync()).Select(n =>
            {
                var runs = Runs(his.Where(h => h.SensorName == n)).ToList();
                return new OperatingCondition { SensorName = n, RunHours = Math.Round(runs.Sum(r => ((r.Off ?? DateTime.Now) - r.On.Time).TotalHours), 2), StartCount = runs.Count, AlarmCount = alarms.Count(a => a == n) };
            }).ToList();
        }

        /// <summary>
        /// 运行段：值大于0起，至值不大于0止（按时间排序的同一指标历史）
        /// </summary>
        private static IEnumerable<(SensorHistory On, DateTime? Off)> Runs(IEnumerable<SensorHistory> rows)
        {
            SensorHistory on = null;
            foreach (var h in rows)
                if (h.Value > 0 && on == null) on = h;
                else if (!(h.Value > 0) && on != null)
                {
                    yield return (on, h.Time);
                    on = null;
                }
            if (on != null) yield return (on, null);
        }

        public async Task<FaultRepairModel> GetFaultRepairMaintenance(string deviceCode, DateTime? startDate, DateTime? endDate)
        {
            var alarms = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && (startDate == null || a.AlarmTime >= startDate) && (endDate == null || a.AlarmTime <= endDate))
                .OrderByDescending(a => a.AlarmTime).ToListAsync();
            var events = await Events(deviceCode).Where(e => (startDate == null || e.Time >= startDate) && (endDate == null || e.Time <= endDate)).ToListAsync();
            var repairs = events.Where(e => e.Type == "维修").ToList();
            var maintains = events.Where(e => e.Type == "保养").ToList();
            return new FaultRepairModel { Alarms = alarms, AlarmCount = alarms.Count, Repairs = repairs, RepairCount = repairs.Count, Maintains = maintains, MaintainCount = maintains.Count };
        }

        private IQueryable<DeviceLifeCycle> Events(string deviceCode) => _db.DeviceLifeCycle.Where(e => e.DeviceCode == deviceCode).OrderByDescending(e => e.Time);

        public async Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList(string deviceCode) => await Events(deviceCode).ToListAsync();

        public async Task<JSONResult.Status> UpdateStationAttribute(StationAttribute data)
        {
            var device = await _db.PandaDevice.FirstOrDefaultAsync(d => d.Code == data.DeviceCode);
            if (device == null) return new JSONResult.Status { statusCode = "0001", errMsg = $"设备{data.DeviceCode}不存在" };
            foreach (var f in data.Fields ?? new()) DeviceFields.Set(device, DeviceFields.List(f.Key)[0], f.Value);
            await _db.SaveChangesAsync();
            return new JSONResult.Status();
        }

        public async Task<List<NoticeModel>> GetNoticeList()
        {
            var reads = await _db.NoticeRead.GroupBy(r => r.NoticeID).Select(g => new { g.Key, N = g.Count() }).ToDictionaryAsync(g => g.Key, g => g.N);
            var list = await _db.Notice.OrderByDescending(n => n.Time).ToListAsync();
            list.ForEach(n => n.ReadCount = reads.GetValueOrDefault(n.ID));
            return list;
        }

        public async Task<NoticeInfo> GetNoticeInfo(int id, int userId)
        {
            if (!await _db.NoticeRead.AnyAsync(r => r.NoticeID == id && r.UserID == userId))
            {
                _db.NoticeRead.Add(new NoticeRead { NoticeID = id, UserID = userId, Time = DateTime.Now });
                await _db.SaveChangesAsync();
            }
            return ((await GetNoticeList()).FirstOrDefault(n => n.ID == id) ?? throw new Exception("公告不存在")).To<NoticeInfo>();
        }

        public async Task SetUserMenuList(UserMenuModel model)
        {
            var row = await _db.UserMenu.FirstOrDefaultAsync(m => m.UserId == model.UserId);
            model.ID = 0;
            if (row == null) _db.UserMenu.Add(model);
            else row.Menus = model.Menus;
            await _db.SaveChangesAsync();
        }

        public async Task<UserMenuModel> GetUserMenuList(int userId) => await _db.UserMenu.FirstOrDefaultAsync(m => m.UserId == userId) ?? new UserMenuModel { UserId = userId };

        public async Task<PagedList<PumpLogModel>> GetPumpLogList(PumpLogSearch search) =>
            (await Logged(search, search.DeviceType, search.SensorName, h => h.SensorName.Contains("运行状态"))).GroupBy(h => (h.DeviceCode, h.SensorName)).SelectMany(Runs)
                .Select(r => new PumpLogModel { DeviceCode = r.On.DeviceCode, SensorName = r.On.SensorName, StartTime = r.On.Time, StopTime = r.Off, RunMinutes = Math.Round(((r.Off ?? DateTime.Now) - r.On.Time).TotalMinutes, 1) })
                .OrderByDescending(p => p.StartTime).ToPagedList(search.PageIndex, search.PageSize);

        private static (DateTime, DateTime) Span(OperationLogSearch s) =>
            (DateTime.TryParse(s.StartTime, out var f) ? f : new DateTime(1900, 1, 1), DateTime.TryParse(s.EndTime, out var t) ? t : new DateTime(9999, 1, 1));

        /// <summary>
        /// 按设备、设备类型、指标和时段取历史（按时间排序）
        /// </summary>
        private async Task<List<SensorHistory>> Logged(OperationLogSearch s, string deviceType, string sensorName, Expression<Func<SensorHistory, bool>> which)
        {
            var (from, to) = Span(s);
            return await _db.SensorHistory.Where(which).Where(h => (string.IsNullOrEmpty(s.DeviceCode) || h.DeviceCode == s.DeviceCode) && (string.IsNullOrEmpty(sensorName) || h.SensorName == sensorName)
                && (string.IsNullOrEmpty(deviceType) || _db.PandaDevice.Any(d => d.Code == h.DeviceCode && d.DeviceType == deviceType)) && h.Time >= from && h.Time <= to).OrderBy(h => h.Time).ToListAsync();
        }

        public Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog(OperationLogSearch search)
        {
            var (from, to) = Span(search);
            return Task.FromResult(_db.RemoteOperationLog.Where(l => (string.IsNullOrEmpty(search.DeviceCode) || l.DeviceCode == search.DeviceCode) && l.OperateTime >= from && l.OperateTime <= to)
                .OrderByDescending(l => l.OperateTime).ToPagedList(search.PageIndex, search.PageSize));
        }

        private IQueryable<DeviceIndicatorConfig> Triggers(string deviceType) => _db.DeviceIndicatorConfig.Where(c => c.DeviceType == deviceType && c.Type == "状态");

        public async Task<List<DeviceRunLog>> GetTriggerIndicator(string deviceType) => (await Triggers(deviceType).ToListAsync()).Select(c => c.To<DeviceRunLog>()).ToList();

        public async Task<PagedList<DeviceRunLogs>> GetTiggerLog(DeviceRunLogSearch search)
        {
            var names = Triggers(search.DeviceType).Select(c => c.Name);
            return (await Logged(search, search.DeviceType, search.SensorName, h => names.Contains(h.SensorName))).GroupBy(h => (h.DeviceCode, h.SensorName))
                .SelectMany(g => g.Zip(g.Skip(1))).Where(p => p.First.Value != p.Second.Value)
                .Select(p => { var x = p.Second.To<DeviceRunLogs>(); x.LastValue = p.First.Value; return x; })
                .OrderByDescending(x => x.Time).ToPagedList(search.PageIndex, search.PageSize);
        }
    }
}
