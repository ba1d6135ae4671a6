using System.Text.Json;

namespace Panda.Monitor.Infrastructure;

// 门禁服务：人员轨迹、基础数据、记录、统计与实时数据（配置与平台见各partial文件）
public partial class DoorService : IDoorService
{
    private readonly BaseDBContext _db;

    public DoorService(BaseDBContext db) => _db = db;

    // 由行生成其派生结果（复制同名属性）
    private static T Ext<T>(object row) => JsonSerializer.Deserialize<T>(JsonSerializer.SerializeToUtf8Bytes(row));

    private IQueryable<PersonTrackRecordResult> Passes(PeriodParam p) => _db.DoorPassRecord.Where(r => r.PassTime >= p.StartTime && r.PassTime <= p.EndTime);

    public Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam p) =>
        Task.FromResult(Passes(p).GroupBy(r => new { r.UserCode, r.UserName }).Select(g => new PersonTrackStaticsResult
        {
            UserCode = g.Key.UserCode, UserName = g.Key.UserName, Count = g.Count(), FirstTime = g.Min(r => r.PassTime), LastTime = g.Max(r => r.PassTime)
        }).OrderBy(r => r.UserCode).ToPagedList(p.PageIndex, p.PageSize));

    public Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam p) =>
        Passes(p).Where(r => r.UserCode == p.UserCode && _db.Door.Any(d => d.Code == r.DoorCode && d.UnitID == p.UnitID)).OrderBy(r => r.PassTime).ToListAsync();

    public Task<List<OrganNameResult>> GetMenJinOrganName() => _db.DoorUnit.Where(u => _db.Door.Any(d => d.UnitID == u.ID)).ToListAsync();

    public Task<List<UserInfoResult>> GetMenJinUserInfoResult() =>
        _db.DoorUser.Select(u => new UserInfoResult { Code = u.UserCode, Name = u.UserName }).Distinct().ToListAsync();

    public Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam p) =>
        Task.FromResult(Passes(p).Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name) || r.UserCode == p.Name))
            .OrderByDescending(r => r.PassTime).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam p) =>
        Task.FromResult(_db.DoorControlLog.Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name))
            && r.ControlTime >= p.StartTime && r.ControlTime <= p.EndTime).OrderByDescending(r => r.ControlTime).ToPagedList(p.PageIndex, p.PageSize));

    // 门禁及单位、在线（门禁主机在线）、最后通行，bands时含绑定设备
    private List<DoorDetailResult> Doors(string name = null, int? unit = null, bool bands = false)
    {
        var list = _db.Door.Where(d => (name == null || d.Name.Contains(name) || d.Code == name) && (unit == null || d.UnitID == unit)).OrderBy(d => d.Code).ToList().Select(Ext<DoorDetailResult>).ToList();
        var codes = list.Select(d => d.Code).ToList();
        var units = _db.DoorUnit.ToDictionary(u => u.ID, u => u.Name);
        var last = _db.DoorPassRecord.Where(r => codes.Contains(r.DoorCode)).GroupBy(r => r.DoorCode).ToDictionary(g => g.Key, g => (DateTime?)g.Max(r => r.PassTime));
        var on = _db.OnlineCodes(list.Select(d => d.DeviceCode ?? ""));
        var devs = (from b in _db.DoorDeviceBand join c in _db.PandaDevice on b.DeviceCode equals c.Code where bands && codes.Contains(b.DoorCode) select new { b.DoorCode, c.Code, c.Name }).ToList();
        foreach (var d in list)
        {
            (d.UnitName, d.OnLine, d.LastPass) = (units.GetValueOrDefault(d.UnitID), on.Contains(d.DeviceCode ?? ""), last.GetValueOrDefault(d.Code));
            if (bands) d.Devices = devs.Where(b => b.DoorCode == d.Code).Select(b => new CodeNameResult { Code = b.Code, Name = b.Name }).ToList();
        }
        return list;
    }

    private HashSet<string> Alarming() => _db.AlarmRecord.Where(a => a.EndTime == null).Select(a => a.DeviceCode).ToHashSet();

    private static T Total<T>(List<(bool On, bool Alarm)> s) where T : DeviceTotal, new() =>
        new() { Total = s.Count, OnLine = s.Count(x => x.On), OffLine = s.Count(x => !x.On), Alarm = s.Count(x => x.Alarm) };

    public Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam p)
    {
        var alarm = Alarming();
        return Task.FromResult(Total<DeviceTotal>(Doors(null, p.UnitID).Select(d => (d.OnLine, alarm.Contains(d.Code))).ToList()));
    }

    // 用户可见的门禁主机：在线、离线及有门禁报警的台数
    public Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess)
    {
        var (doors, alarm) = (_db.Door.Where(d => _db.VisibleDevices(userID, userAccess).Any(c => c.Code == d.DeviceCode)).ToList(), Alarming());
        var on = _db.OnlineCodes(doors.Select(d => d.DeviceCode));
        return Task.FromResult(Total<PandaAcsVms>(doors.GroupBy(d => d.DeviceCode).Select(g => (on.Contains(g.Key), g.Any(d => alarm.Contains(d.Code)))).ToList()));
    }

    public Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam p)
    {
        var doors = Doors(null, p.UnitID);
        return Task.FromResult(new DoorBrandResult { Total = doors.Count, Brands = doors.GroupBy(d => d.Brand).Select(g => new ValueName { Name = g.Key, Value = g.Count().ToString() }).ToList() });
    }

    public Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam p) =>
        Task.FromResult(Doors().GroupBy(d => p.GroupBy == "Area" ? d.Area : d.UnitName).Select(g => new DoorNumResult { Name = g.Key, Count = g.Count() }).ToList());

    public Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> codes) =>
        Task.FromResult(codes.Select(c => new ValueName { Name = c, Value = (_db.AlarmRecord.Where(a => a.EndTime == null && a.DeviceCode == c).Max(a => (int?)a.Level) ?? 0) + "" }).ToList());

    public Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam p) =>
        Task.FromResult((from a in _db.AlarmRecord join d in _db.Door on a.DeviceCode equals d.Code where a.EndTime == null orderby a.AlarmTime descending select new { a, d.Name })
            .ToList().Select(x => { var r = Ext<AlarmRealTimeResult>(x.a); r.DoorName = x.Name; return r; }).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam p) => Task.FromResult(Doors(p.Name, p.UnitID).ToPagedList<DeviceInfoResult>(p.PageIndex, p.PageSize));

    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam p) => Task.FromResult(Doors(p.Name, p.UnitID, true).ToPagedList<DeviceInfoResult>(p.PageIndex, p.PageSize));

    public Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam p) =>
        _db.DoorStatus.Where(s => s.DoorCode == p.Code && s.Time >= p.StartTime && s.Time <= p.EndTime).OrderBy(s => s.Time).ToListAsync();
}
