using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 巡检方案、执行巡检、job日志与巡检记录
    /// </summary>
    public class PatrolService : IPatrolService
    {
        private readonly BaseDBContext _db;

        public PatrolService(BaseDBContext db) => _db = db;

        private async Task SaveDevices(SchemeInfo s)
        {
            _db.RemoveRange(_db.PatrolSchemeDevice.Where(d => d.SchemeID == s.ID));
            _db.AddRange((s.DeviceCodes ?? new()).Select(c => new PatrolSchemeDevice { SchemeID = s.ID, DeviceCode = c }));
            await _db.SaveChangesAsync();
        }

        public async Task AddInspectionScheme(SchemeAdd edit)
        {
            var s = StoredFiles.To<SchemeInfo>(edit);
            _db.Add(s);
            await _db.SaveChangesAsync();
            await SaveDevices(s);
        }

        public async Task EditInspectionScheme(SchemeInfo info)
        {
            _db.Update(info);
            await SaveDevices(info);
        }

        public async Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName)
        {
            var list = new List<SchemeListResult>();
            foreach (var s in await _db.PatrolScheme.Where(s => s.Name.Contains(schemeName ?? "")).ToListAsync())
            {
                var r = StoredFiles.To<SchemeListResult>(await Load(s));
                r.DeviceCount = r.DeviceCodes.Count;
                list.Add(r);
            }
            return list;
        }

        private async Task<SchemeInfo> Load(SchemeInfo s)
        {
            s.DeviceCodes = await _db.PatrolSchemeDevice.Where(d => d.SchemeID == s.ID).Select(d => d.DeviceCode).ToListAsync();
            return s;
        }

        private Task<List<PandaDevice>> Devices(int id) => _db.PandaDevice.Where(p => _db.PatrolSchemeDevice.Any(d => d.SchemeID == id && d.DeviceCode == p.Code)).ToListAsync();

        public async Task<PatrolDevices> GetSchemeDevices(int schemeId) =>
            new PatrolDevices { SchemeID = schemeId, SchemeName = (await _db.PatrolScheme.FindAsync(schemeId)).Name, Devices = await Devices(schemeId) };

        public async Task DelInspectionScheme(int id)
        {
            _db.RemoveRange(_db.PatrolSchemeDevice.Where(d => d.SchemeID == id));
            _db.Remove(await _db.PatrolScheme.FindAsync(id));
            await _db.SaveChangesAsync();
        }

        public async Task<SchemeInfo> GetInspectionSchemeInfo(int id) => await Load(await _db.PatrolScheme.FindAsync(id));

        public async Task SettingInspectionSchemeState(int id)
        {
            var s = await _db.PatrolScheme.FindAsync(id);
            s.IsOpen = !s.IsOpen;
            await _db.SaveChangesAsync();
        }

        /// <summary>
        /// 按方案检查各设备的在线、未结束报警与指标是否在配置范围内，写巡检记录、明细与job日志
        /// </summary>
        public async Task ExcutePatrolJob(int schemeId, bool isAuto)
        {
            var s = await _db.PatrolScheme.FindAsync(schemeId);
            if (isAuto && !s.IsOpen) return;
            var start = DateTime.Now;
            var devices = await Devices(schemeId);
            var codes = devices.Select(d => d.Code).ToList();
            var online = _db.OnlineCodes(codes);
            var alarms = await _db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).GroupBy(a => a.DeviceCode).Select(g => new { g.Key, N = g.Count() }).ToDictionaryAsync(a => a.Key, a => a.N);
            var sensors = await (from x in _db.DeviceSensor
                                 join d in _db.PandaDevice on x.DeviceCode equals d.Code
                                 join c in _db.DeviceIndicatorConfig on new { d.DeviceType, x.Name } equals new { c.DeviceType, c.Name }
                                 where codes.Contains(x.DeviceCode) && (x.Value < c.MinValue || x.Value > c.MaxValue)
                                 select new { x.DeviceCode, x.Name, x.Value }).ToListAsync();
            var details = new List<PatrolDetail>();
            foreach (var d in devices)
            {
                void Add(string item, bool ok, string content) => details.Add(new PatrolDetail { DeviceCode = d.Code, DeviceName = d.Name, Item = item, Result = ok, Content = content });
                var n = alarms.GetValueOrDefault(d.Code);
                var bad = sensors.Where(x => x.DeviceCode == d.Code).Select(x => $"{x.Name}:{x.Value}").ToList();
                if (s.CheckOnline) Add("在线", online.Contains(d.Code), online.Contains(d.Code) ? "在线" : "离线");
                if (s.CheckAlarm) Add("报警", n == 0, $"{n}条未结束报警");
                if (s.CheckIndicator) Add("指标", bad.Count == 0, string.Join(",", bad));
            }
            var failed = details.Where(x => !x.Result).Select(x => x.DeviceCode).Distinct().Count();
            var record = new PatrolRecord { SchemeID = s.ID, SchemeName = s.Name, Time = start, IsAuto = isAuto, Result = failed == 0, DeviceCount = devices.Count, FailCount = failed };
            _db.Add(record);
            await _db.SaveChangesAsync();
            details.ForEach(x => x.RecordID = record.ID);
            _db.AddRange(details);
            _db.Add(new PatrolJobLog { SchemeID = s.ID, IsAuto = isAuto, StartTime = start, EndTime = DateTime.Now, Outcome = failed == 0 ? "通过" : $"{failed}台设备异常" });
            await _db.SaveChangesAsync();
        }

        public async Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds)
        {
            var ids = StoredFiles.Ids(schemeIds);
            return await _db.PatrolJobLog.Where(l => ids.Contains(l.SchemeID)).OrderByDescending(l => l.StartTime).ToListAsync();
        }

        private IQueryable<PatrolRecord> Records(Q_PatrolRecord q) => _db.PatrolRecord.Where(r => (q.dateFrom == null || r.Time >= q.dateFrom) && (q.dateTo == null || r.Time <= q.dateTo)
            && r.SchemeName.Contains(q.schemeName ?? "") && (q.result == null || r.Result == q.result)).OrderByDescending(r => r.Time);

        public Task<PagedList<PatrolRecord>> GetPartrolRecordList(Q_PatrolRecord q) => Task.FromResult(Records(q).ToPagedList(q.pageIndex, q.pageSize));

        public async Task<(Stream stream, string fileName)> ExportPartrolRecordList(Q_PatrolRecord model)
        {
            var ms = new MemoryStream();
            await ms.SaveAsAsync(await Records(model).ToListAsync());
            ms.Position = 0;
            return (ms, $"巡检记录{DateTime.Now:yyyyMMddHHmmss}.xlsx");
        }

        public Task<List<PatrolDetail>> GetPatrolRecordDetail(Q_PatrolDetail q) =>
            _db.PatrolDetail.Where(d => d.RecordID == q.recordId && (q.deviceCode == null || d.DeviceCode == q.deviceCode) && (!q.onlyFailed || !d.Result)).ToListAsync();
    }
}
