namespace Panda.Monitor.Infrastructure;

// 门禁配置、授权人员、设备绑定
public partial class DoorService
{
    public Task<List<DoorInfoResult>> GetDoorInfoByCode(CodeParam p) =>
        _db.Door.Where(d => d.Code == p.Code || d.DeviceCode == p.Code || d.RoomCode == p.Code).OrderBy(d => d.Code).ToListAsync();

    public Task<PagedList<DoorListResult>> GetDoorInfoList(QueryDoorInfoParam p) =>
        Task.FromResult(Doors(p.Name, p.UnitID).ToPagedList<DoorListResult>(p.PageIndex, p.PageSize));

    public Task<DoorDetailResult> GetDoorDetailByCode(string code) => Task.FromResult(Doors(code, null, true).FirstOrDefault(d => d.Code == code));

    public Task<List<CodeNameResult>> GetDoorListByCode(string code) =>
        _db.PandaDevice.Where(c => _db.Door.Any(d => d.RoomCode == code && d.DeviceCode == c.Code)).OrderBy(c => c.Code).Select(c => new CodeNameResult { Code = c.Code, Name = c.Name }).ToListAsync();

    // 单位-机房-门禁
    public Task<List<DoorTreeResult>> GetDoorTree(QueryDoorTreeParam p)
    {
        var doors = Doors(p.Name);
        var rooms = _db.PandaDevice.Where(r => doors.Select(d => d.RoomCode).Contains(r.Code)).ToDictionary(r => r.Code, r => r.Name);
        DoorTreeResult N(string code, string name, IEnumerable<DoorTreeResult> children = null) => new() { Code = code, Name = name, Children = children?.ToList() };
        return Task.FromResult(doors.GroupBy(d => (d.UnitID, d.UnitName)).Select(u => N(u.Key.UnitID + "", u.Key.UnitName,
            u.GroupBy(d => d.RoomCode ?? "").Select(r => N(r.Key, rooms.GetValueOrDefault(r.Key), r.Select(d => N(d.Code, d.Name)))))).ToList());
    }

    public Task SaveDoorInfo(SaveDoorInfoParam p) => MultiSaveDoorInfo(new List<SaveDoorInfoParam> { p });

    // 已有编号则编辑
    public Task MultiSaveDoorInfo(List<SaveDoorInfoParam> list)
    {
        foreach (var p in list)
        {
            var door = _db.Door.FirstOrDefault(d => d.Code == p.Code);
            p.ID = door?.ID ?? 0;
            if (door == null) _db.Door.Add(Ext<DoorInfoResult>(p));
            else _db.Entry(door).CurrentValues.SetValues(p);
        }
        return _db.SaveChangesAsync();
    }

    public Task DeleteDoorByCode(string code)
    {
        _db.DoorUser.RemoveRange(_db.DoorUser.Where(u => u.DoorCode == code));
        _db.DoorDeviceBand.RemoveRange(_db.DoorDeviceBand.Where(b => b.DoorCode == code));
        _db.Door.RemoveRange(_db.Door.Where(d => d.Code == code));
        return _db.SaveChangesAsync();
    }

    public Task<PagedList<DoorUserResult>> GetDoorUserByCode(QueryDoorUserParam p) =>
        Task.FromResult(_db.DoorUser.Where(u => u.DoorCode == p.Code).OrderBy(u => u.UserCode).ToPagedList(p.PageIndex, p.PageSize));

    public Task SaveDoorUser(SaveDoorUserParam p)
    {
        var have = _db.DoorUser.Where(u => u.DoorCode == p.DoorCode).Select(u => u.UserCode);
        _db.DoorUser.AddRange(_db.PandaUser.Where(u => p.UserIDs.Contains(u.ID) && !have.Contains(u.Account)).ToList()
            .Select(u => new DoorUserResult { DoorCode = p.DoorCode, UserCode = u.Account, UserName = u.Name }));
        return _db.SaveChangesAsync();
    }

    // codes：授权记录ID，逗号分隔
    public Task DeleteDoorUserByCodes(string codes)
    {
        var ids = codes.Split(',').Select(int.Parse).ToList();
        _db.DoorUser.RemoveRange(_db.DoorUser.Where(u => ids.Contains(u.ID)));
        return _db.SaveChangesAsync();
    }

    public Task BandDoorDevice(BandDoorDeviceParam p)
    {
        var have = _db.DoorDeviceBand.Where(b => b.DoorCode == p.DoorCode).Select(b => b.DeviceCode).ToList();
        _db.DoorDeviceBand.AddRange(p.DeviceCodes.Except(have).Select(c => new DoorDeviceBand { DoorCode = p.DoorCode, DeviceCode = c }));
        return _db.SaveChangesAsync();
    }

    public Task DeleteDeviceDoorBand(BandDoorDeviceParam p)
    {
        _db.DoorDeviceBand.RemoveRange(_db.DoorDeviceBand.Where(b => b.DoorCode == p.DoorCode && p.DeviceCodes.Contains(b.DeviceCode)));
        return _db.SaveChangesAsync();
    }
}
