/*
 * Handles door access queries and edits over the door tables. Most door views go through Doors,
 * which loads each matching door with its unit name, latest pass and bound devices, sets its
 * online state from the controller's device code, and maps it to the result type. Total turns
 * those rows into online, offline and alarm counts per grouping key. Pass and control logs are
 * filtered by an inclusive time window and paged. Writes go through the context's Save and
 * RemoveWhere helpers.
 */
namespace Panda.Monitor.Infrastructure;

public partial class DoorService(BaseDBContext db) : IDoorService
{
    private IQueryable<PersonTrackRecordResult> Passes(PeriodParam p) => db.DoorPassRecord.Where(r => r.PassTime >= p.StartTime && r.PassTime <= p.EndTime);

    /// <summary>
    /// One row per user code and name, giving the pass count and first and last pass in the period,
    /// ordered by user code.
    /// </summary>
    public Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam p) =>
        Task.FromResult(Passes(p).GroupBy(r => new { r.UserCode, r.UserName }).Select(g => new PersonTrackStaticsResult
        {
            UserCode = g.Key.UserCode, UserName = g.Key.UserName, Count = g.Count(), FirstTime = g.Min(r => r.PassTime), LastTime = g.Max(r => r.PassTime)
        }).OrderBy(r => r.UserCode).ToPagedList(p.PageIndex, p.PageSize));

    /// <summary>
    /// Only passes through doors of the given unit count.
    /// </summary>
    public Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam p) =>
        Passes(p).Where(r => r.UserCode == p.UserCode && db.Door.Any(d => d.Code == r.DoorCode && d.UnitID == p.UnitID)).OrderBy(r => r.PassTime).ToListAsync();

    /// <summary>
    /// Only units that own at least one door.
    /// </summary>
    public Task<List<OrganNameResult>> GetMenJinOrganName() => db.DoorUnit.Where(u => db.Door.Any(d => d.UnitID == u.ID)).ToListAsync();

    /// <summary>
    /// Distinct code and name pairs, so a user on several doors appears once.
    /// </summary>
    public Task<List<UserInfoResult>> GetMenJinUserInfoResult() =>
        db.DoorUser.Select(u => new UserInfoResult { Code = u.UserCode, Name = u.UserName }).Distinct().ToListAsync();

    /// <summary>
    /// Name matches part of the user name or the exact user code.
    /// </summary>
    public Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam p) =>
        Task.FromResult(Passes(p).Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name) || r.UserCode == p.Name))
            .OrderByDescending(r => r.PassTime).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam p) =>
        Task.FromResult(db.DoorControlLog.Where(r => (p.Code == null || r.DoorCode == p.Code) && (p.Name == null || r.UserName.Contains(p.Name))
            && r.ControlTime >= p.StartTime && r.ControlTime <= p.EndTime).OrderByDescending(r => r.ControlTime).ToPagedList(p.PageIndex, p.PageSize));

    // Online is the door controller's (DeviceCode) state; bands adds the bound devices
    private List<DoorDetailResult> Doors(string name = null, int? unit = null, bool bands = false)
    {
        // Unit name, last pass and bound devices are projected with each door and read together
        // with ToList.
        var rows = (from d in db.Door
                    where (name == null || d.Name.Contains(name) || d.Code == name) && (unit == null || d.UnitID == unit)
                    orderby d.Code
                    select new
                    {
                        d,
                        Unit = db.DoorUnit.Where(u => u.ID == d.UnitID).Select(u => u.Name).FirstOrDefault(),
                        Last = db.DoorPassRecord.Where(r => r.DoorCode == d.Code).Max(r => (DateTime?)r.PassTime),
                        Devices = (from b in db.DoorDeviceBand join c in db.PandaDevice on b.DeviceCode equals c.Code where b.DoorCode == d.Code select new CodeNameResult { Code = c.Code, Name = c.Name }).ToList()
                    }).ToList();
        // A missing controller code is looked up as an empty string.
        var on = db.OnlineCodes(rows.Select(r => r.d.DeviceCode ?? ""));
        // Bound devices are kept only when bands is true; otherwise Devices is null.
        return rows.Select(r => r.d.As<DoorDetailResult>().With(d =>
            (d.UnitName, d.OnLine, d.LastPass, d.Devices) = (r.Unit, on.Contains(d.DeviceCode ?? ""), r.Last, bands ? r.Devices : null))).ToList();
    }

    // Counts per key: a door controller is alarming when one of its doors is
    private T Total<T>(IEnumerable<DoorDetailResult> doors, Func<DoorDetailResult, string> key) where T : DeviceTotal, new()
    {
        // Open alarms are those with no end time.
        var alarm = db.AlarmRecord.Where(a => a.EndTime == null).Select(a => a.DeviceCode).ToHashSet();
        // A group takes its online state from its first door and is alarming when any of its doors
        // has an open alarm, so a controller with two doors, one alarming, counts once as
        // alarming.
        var s = doors.GroupBy(key).Select(g => (On: g.First().OnLine, Alarm: g.Any(d => alarm.Contains(d.Code)))).ToList();
        // OnLine plus OffLine always equals Total.
        return new() { Total = s.Count, OnLine = s.Count(x => x.On), OffLine = s.Count(x => !x.On), Alarm = s.Count(x => x.Alarm) };
    }

    /// <summary>
    /// Counted per door.
    /// </summary>
    public Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam p) => Task.FromResult(Total<DeviceTotal>(Doors(null, p.UnitID), d => d.Code));

    public Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess)
    {
        var visible = db.VisibleDevices(userID, userAccess).Select(c => c.Code).ToList();
        // Only doors whose controller the user may see, counted per controller.
        return Task.FromResult(Total<PandaAcsVms>(Doors().Where(d => visible.Contains(d.DeviceCode)), d => d.DeviceCode));
    }

    public Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam p)
    {
        var doors = Doors(null, p.UnitID);
        // Counts per brand are returned as text.
        return Task.FromResult(new DoorBrandResult { Total = doors.Count, Brands = doors.GroupBy(d => d.Brand).Select(g => new ValueName { Name = g.Key, Value = g.Count() + "" }).ToList() });
    }

    /// <summary>
    /// GroupBy Area groups by area; any other value groups by unit name.
    /// </summary>
    public Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam p) =>
        Task.FromResult(Doors().GroupBy(d => p.GroupBy == "Area" ? d.Area : d.UnitName).Select(g => new DoorNumResult { Name = g.Key, Count = g.Count() }).ToList());

    public Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> codes)
    {
        var levels = db.OpenLevels(codes);
        // A code without an open alarm gets level 0, the default for int.
        return Task.FromResult(codes.Select(c => new ValueName { Name = c, Value = levels.GetValueOrDefault(c) + "" }).ToList());
    }

    /// <summary>
    /// Open alarms are joined to doors by code, newest first, in the database; mapping and paging
    /// then run in memory.
    /// </summary>
    public Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam p) =>
        Task.FromResult((from a in db.AlarmRecord join d in db.Door on a.DeviceCode equals d.Code where a.EndTime == null orderby a.AlarmTime descending select new { a, d.Name }).AsEnumerable()
            .Select(x => x.a.As<AlarmRealTimeResult>().With(r => r.DoorName = x.Name)).ToPagedList(p.PageIndex, p.PageSize));

    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam p) => Task.FromResult(Doors(p.Name, p.UnitID).ToPagedList<DeviceInfoResult>(p.PageIndex, p.PageSize));

    /// <summary>
    /// Same as GetDoorRealInfo but includes each door's bound devices.
    /// </summary>
    public Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam p) => Task.FromResult(Doors(p.Name, p.UnitID, true).ToPagedList<DeviceInfoResult>(p.PageIndex, p.PageSize));

    public Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam p) =>
        db.DoorStatus.Where(s => s.DoorCode == p.Code && s.Time >= p.StartTime && s.Time <= p.EndTime).OrderBy(s => s.Time).ToListAsync();

    /// <summary>
    /// The code may match a door code, a controller code or a machine room code.
    /// </summary>
    public Task<List<DoorInfoResult>> GetDoorInfoByCode(CodeParam p) =>
        db.Door.Where(d => d.Code == p.Code || d.DeviceCode == p.Code || d.RoomCode == p.Code).OrderBy(d => d.Code).ToListAsync();

    public Task<PagedList<DoorListResult>> GetDoorInfoList(QueryDoorInfoParam p) => Task.FromResult(Doors(p.Name, p.UnitID).ToPagedList<DoorListResult>(p.PageIndex, p.PageSize));

    /// <summary>
    /// Doors also matches on partial names, so the exact code match picks the single door.
    /// </summary>
    public Task<DoorDetailResult> GetDoorDetailByCode(string code) => Task.FromResult(Doors(code, null, true).FirstOrDefault(d => d.Code == code));

    /// <summary>
    /// Controller devices of the doors in the given room.
    /// </summary>
    public Task<List<CodeNameResult>> GetDoorListByCode(string code) =>
        db.PandaDevice.Where(c => db.Door.Any(d => d.RoomCode == code && d.DeviceCode == c.Code)).OrderBy(c => c.Code).Select(c => new CodeNameResult { Code = c.Code, Name = c.Name }).ToListAsync();

    // Unit, then machine room, then door
    public Task<List<DoorTreeResult>> GetDoorTree(QueryDoorTreeParam p)
    {
        var doors = Doors(p.Name);
        // Room names come from PandaDevice rows whose code is the room code of a listed door.
        var rooms = db.PandaDevice.Where(r => doors.Select(d => d.RoomCode).Contains(r.Code)).ToDictionary(r => r.Code, r => r.Name);
        DoorTreeResult N(string code, string name, IEnumerable<DoorTreeResult> children = null) => new() { Code = code, Name = name, Children = children?.ToList() };
        // Unit nodes use the unit ID as text for their code; doors without a room are grouped
        // under an empty room code.
        return Task.FromResult(doors.GroupBy(d => (d.UnitID, d.UnitName)).Select(u => N(u.Key.UnitID + "", u.Key.UnitName,
            u.GroupBy(d => d.RoomCode ?? "").Select(r => N(r.Key, rooms.GetValueOrDefault(r.Key), r.Select(d => N(d.Code, d.Name)))))).ToList());
    }

    public Task SaveDoorInfo(SaveDoorInfoParam p) => MultiSaveDoorInfo(new() { p });

    // A known code edits that door
    public Task MultiSaveDoorInfo(List<SaveDoorInfoParam> list)
    {
        // Each entry takes the ID of the door with its code, or 0 when the code is new.
        list.ForEach(p => p.ID = db.Door.Where(d => d.Code == p.Code).Select(d => d.ID).FirstOrDefault());
        return db.Save(list.Select(p => p.As<DoorInfoResult>()).ToArray());
    }

    /// <summary>
    /// The door's users and device bindings are removed along with the door.
    /// </summary>
    public Task DeleteDoorByCode(string code) =>
        db.RemoveWhere(db.DoorUser.Where(u => u.DoorCode == code), db.DoorDeviceBand.Where(b => b.DoorCode == code), db.Door.Where(d => d.Code == code));

    public Task<PagedList<DoorUserResult>> GetDoorUserByCode(QueryDoorUserParam p) =>
        Task.FromResult(db.DoorUser.Where(u => u.DoorCode == p.Code).OrderBy(u => u.UserCode).ToPagedList(p.PageIndex, p.PageSize));

    public Task SaveDoorUser(SaveDoorUserParam p)
    {
        var have = db.DoorUser.Where(u => u.DoorCode == p.DoorCode).Select(u => u.UserCode);
        // Only users not yet on the door are added, keyed by account; have stays a query, so this
        // check runs in the database.
        return db.Save(db.PandaUser.Where(u => p.UserIDs.Contains(u.ID) && !have.Contains(u.Account))
            .Select(u => new DoorUserResult { DoorCode = p.DoorCode, UserCode = u.Account, UserName = u.Name }).ToArray());
    }

    // codes: DoorUser IDs, comma separated
    public Task DeleteDoorUserByCodes(string codes)
    {
        // Any item that is not an integer throws a FormatException.
        var ids = codes.Split(',').Select(int.Parse).ToList();
        return db.RemoveWhere(db.DoorUser.Where(u => ids.Contains(u.ID)));
    }

    public Task BandDoorDevice(BandDoorDeviceParam p)
    {
        var have = db.DoorDeviceBand.Where(b => b.DoorCode == p.DoorCode).Select(b => b.DeviceCode).ToList();
        // Only devices not yet bound are added, and Except also removes duplicates within
        // DeviceCodes.
        return db.Save(p.DeviceCodes.Except(have).Select(c => new DoorDeviceBand { DoorCode = p.DoorCode, DeviceCode = c }).ToArray());
    }

    public Task DeleteDeviceDoorBand(BandDoorDeviceParam p) =>
        db.RemoveWhere(db.DoorDeviceBand.Where(b => b.DoorCode == p.DoorCode && p.DeviceCodes.Contains(b.DeviceCode)));
}
