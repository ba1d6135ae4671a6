/*
 * Manages patrol schemes and runs them. A scheme is a PatrolScheme row plus its PatrolSchemeDevice
 * links. A run checks each linked device for online status, open alarms and out-of-range
 * indicators. It writes a PatrolRecord, then writes its PatrolDetail rows and a PatrolJobLog.
 * Records can be filtered, paged, or exported to an xlsx stream with MiniExcel.
 */
using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

public class PatrolService(BaseDBContext db) : IPatrolService
{
    private IQueryable<PatrolSchemeDevice> SchemeDevices(int id) => db.PatrolSchemeDevice.Where(d => d.SchemeID == id);

    public Task AddInspectionScheme(SchemeAdd edit) => EditInspectionScheme(edit.As<SchemeInfo>());

    public async Task EditInspectionScheme(SchemeInfo info)
    {
        // The scheme is saved first so that a new scheme has its ID before the device links
        // reference it.
        await db.Save(info);
        // Existing links are loaded and marked deleted; the next save deletes them and inserts the
        // new links together.
        db.RemoveRange(SchemeDevices(info.ID));
        await db.Save([.. info.DeviceCodes.Select(c => new PatrolSchemeDevice { SchemeID = info.ID, DeviceCode = c })]);
    }

    /// <summary>
    /// A null name becomes "", which every name contains. Device codes are loaded separately for
    /// each scheme.
    /// </summary>
    public Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName) =>
        Task.FromResult(db.PatrolScheme.Where(s => s.Name.Contains(schemeName ?? "")).ToList().Select(s => Load(s).As<SchemeListResult>()).ToList());

    private SchemeInfo Load(SchemeInfo s) => s.With(x => x.DeviceCodes = SchemeDevices(x.ID).Select(d => d.DeviceCode).ToList());

    public async Task<PatrolDevices> GetSchemeDevices(int schemeId) =>
        new PatrolDevices { SchemeID = schemeId, SchemeName = (await db.PatrolScheme.FindAsync(schemeId)).Name, Devices = Devices(schemeId) };

    private List<PandaDevice> Devices(int id) => db.PandaDevice.Where(p => db.PatrolSchemeDevice.Any(d => d.SchemeID == id && d.DeviceCode == p.Code)).ToList();

    /// <summary>
    /// The links and the scheme are deleted in the same save.
    /// </summary>
    public Task DelInspectionScheme(int id) => db.RemoveWhere(SchemeDevices(id), db.PatrolScheme.Where(s => s.ID == id));

    public Task<SchemeInfo> GetInspectionSchemeInfo(int id) => Task.FromResult(Load(db.PatrolScheme.Find(id)));

    /// <summary>
    /// Flips IsOpen with a single database UPDATE, without loading the scheme.
    /// </summary>
    public Task SettingInspectionSchemeState(int id) => db.PatrolScheme.Where(s => s.ID == id).ExecuteUpdateAsync(u => u.SetProperty(s => s.IsOpen, s => !s.IsOpen));

    public async Task ExcutePatrolJob(int schemeId, bool isAuto)
    {
        var s = await db.PatrolScheme.FindAsync(schemeId);
        // Automatic runs skip closed schemes; manual runs always proceed.
        if (isAuto && !s.IsOpen) return;
        var devices = Devices(schemeId);
        var online = db.OnlineCodes(devices.Select(d => d.Code));
        // Each device yields up to three details, one per enabled check. Disabled checks give
        // null, and OfType drops those.
        var details = devices.SelectMany(d => new[]
        {
            s.CheckOnline ? Detail(d, "在线", online.Contains(d.Code) ? null : "离线") : null,
            s.CheckAlarm ? Detail(d, "报警", db.AlarmRecord.Count(a => a.EndTime == null && a.DeviceCode == d.Code) is int n and > 0 ? $"{n}条未结束报警" : null) : null,
            s.CheckIndicator ? Detail(d, "指标", string.Join(",", OutOfRange(d))) : null
        }).OfType<PatrolDetail>().ToList();
        // Failed counts devices, not items: a device that fails both the online and alarm checks
        // counts once.
        var failed = details.Where(x => !x.Result).DistinctBy(x => x.DeviceCode).Count();
        var record = new PatrolRecord { SchemeID = s.ID, SchemeName = s.Name, Time = DateTime.Now, IsAuto = isAuto, Result = failed == 0, DeviceCount = devices.Count, FailCount = failed };
        // The record is saved first so that its generated ID can be set on each detail.
        await db.Save(record);
        details.ForEach(x => x.RecordID = record.ID);
        await db.Save([.. details, new PatrolJobLog { SchemeID = s.ID, StartTime = record.Time, EndTime = DateTime.Now, Outcome = record.Result ? "通过" : $"{failed}台设备异常" }]);
    }

    /// <summary>
    /// A null or empty fault means the item passed.
    /// </summary>
    private static PatrolDetail Detail(PandaDevice d, string item, string fault) =>
        new PatrolDetail { DeviceCode = d.Code, DeviceName = d.Name, Item = item, Result = string.IsNullOrEmpty(fault), Content = fault };

    /// <summary>
    /// Matches current values to the device type's indicator config by name. Those outside MinValue
    /// to MaxValue are listed as name:value.
    /// </summary>
    private IEnumerable<string> OutOfRange(PandaDevice d) =>
        (from x in db.DeviceSensor
         join c in db.DeviceIndicatorConfig on x.Name equals c.Name
         where x.DeviceCode == d.Code && c.DeviceType == d.DeviceType && (x.Value < c.MinValue || x.Value > c.MaxValue)
         select x).AsEnumerable().Select(x => $"{x.Name}:{x.Value}");

    /// <summary>
    /// Scheme IDs are compared as strings against the split list.
    /// </summary>
    public async Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds) =>
        await db.PatrolJobLog.Where(l => HistoryData.Split(schemeIds).Contains(l.SchemeID.ToString())).OrderByDescending(l => l.StartTime).ToListAsync();

    /// <summary>
    /// A null result filter matches every record.
    /// </summary>
    private IQueryable<PatrolRecord> Records(Q_PatrolRecord q) => db.PatrolRecord.Where(r => (q.dateFrom == null || r.Time >= q.dateFrom) && (q.dateTo == null || r.Time <= q.dateTo)
        && r.SchemeName.Contains(q.schemeName ?? "") && r.Result == (q.result ?? r.Result)).OrderByDescending(r => r.Time);

    public Task<PagedList<PatrolRecord>> GetPartrolRecordList(Q_PatrolRecord q) => Task.FromResult(Records(q).ToPagedList(q.pageIndex, q.pageSize));

    public async Task<(Stream stream, string fileName)> ExportPartrolRecordList(Q_PatrolRecord model)
    {
        var ms = new MemoryStream();
        await ms.SaveAsAsync(await Records(model).ToListAsync());
        // The stream is rewound so the caller reads the workbook from the start; the caller owns
        // the stream.
        ms.Position = 0;
        return (ms, $"巡检记录{DateTime.Now:yyyyMMddHHmmss}.xlsx");
    }

    public Task<List<PatrolDetail>> GetPatrolRecordDetail(Q_PatrolDetail q) =>
        db.PatrolDetail.Where(d => d.RecordID == q.recordId && (q.deviceCode == null || d.DeviceCode == q.deviceCode) && (!q.onlyFailed || !d.Result)).ToListAsync();
}
