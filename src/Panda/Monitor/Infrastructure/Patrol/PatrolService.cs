using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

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

    public Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName) =>
        Task.FromResult(_db.PatrolScheme.Where(s => s.Name.Contains(schemeName ?? "")).ToList().Select(s => StoredFiles.To<SchemeListResult>(Load(s))).ToList());

    private SchemeInfo Load(SchemeInfo s)
    {
        s.DeviceCodes = _db.PatrolSchemeDevice.Where(d => d.SchemeID == s.ID).Select(d => d.DeviceCode).ToList();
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

    public Task<SchemeInfo> GetInspectionSchemeInfo(int id) => Task.FromResult(Load(_db.PatrolScheme.Find(id)));

    public async Task SettingInspectionSchemeState(int id)
    {
        var s = await _db.PatrolScheme.FindAsync(id);
        s.IsOpen = !s.IsOpen;
        await _db.SaveChangesAsync();
    }

    public async Task ExcutePatrolJob(int schemeId, bool isAuto)
    {
        var s = await _db.PatrolScheme.FindAsync(schemeId);
        if (isAuto && !s.IsOpen) return;
        var devices = await Devices(schemeId);
        var codes = devices.Select(d => d.Code).ToList();
        var online = _db.OnlineCodes(codes);
        var alarms = await _db.AlarmRecord.Where(a => a.EndTime == null && codes.Contains(a.DeviceCode)).Select(a => a.DeviceCode).ToListAsync();
        var sensors = await (from x in _db.DeviceSensor
                             join d in _db.PandaDevice on x.DeviceCode equals d.Code
                             join c in _db.DeviceIndicatorConfig on new { d.DeviceType, x.Name } equals new { c.DeviceType, c.Name }
                             where codes.Contains(x.DeviceCode) && (x.Value < c.MinValue || x.Value > c.MaxValue)
                             select new { x.DeviceCode, x.Name, x.Value }).ToListAsync();
        var details = devices.SelectMany(d => new[]
        {
            s.CheckOnline ? Detail(d, "在线", online.Contains(d.Code) ? null : "离线") : null,
            s.CheckAlarm ? Detail(d, "报警", alarms.Contains(d.Code) ? $"{alarms.Count(c => c == d.Code)}条未结束报警" : null) : null,
            s.CheckIndicator ? Detail(d, "指标", string.Join(",", sensors.Where(x => x.DeviceCode == d.Code).Select(x => $"{x.Name}:{x.Value}"))) : null
        }).Where(x => x != null).ToList();
        var failed = details.Where(x => !x.Result).Select(x => x.DeviceCode).Distinct().Count();
        var record = new PatrolRecord { SchemeID = s.ID, SchemeName = s.Name, Time = DateTime.Now, IsAuto = isAuto, Result = failed == 0, DeviceCount = devices.Count, FailCount = failed };
        _db.Add(record);
        await _db.SaveChangesAsync();
        details.ForEach(x => x.RecordID = record.ID);
        _db.AddRange(details);
        _db.Add(new PatrolJobLog { SchemeID = s.ID, StartTime = DateTime.Now, EndTime = DateTime.Now, Outcome = record.Result ? "通过" : $"{failed}台设备异常" });
        await _db.SaveChangesAsync();
    }

    private static PatrolDetail Detail(PandaDevice d, string item, string fault) =>
        new PatrolDetail { DeviceCode = d.Code, DeviceName = d.Name, Item = item, Result = string.IsNullOrEmpty(fault), Content = fault };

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
