namespace Panda.Monitor.Infrastructure;

public class GroupService(BaseDBContext db) : IGroupService
{
    public Task<PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string groupName, int pageIndex, int pageSize) =>
        Task.FromResult(Groups(groupIDs).Where(g => groupName == null || g.Name.Contains(groupName)).ToPagedList(pageIndex, pageSize));

    public async Task<bool> DeleteGroup(int groupID) => await db.RemoveWhere(db.GroupInfo.Where(g => g.ID == groupID),
        db.GroupInfoUser.Where(u => u.GroupID == groupID), db.GroupInfoDevice.Where(d => d.GroupID == groupID)) > 0;

    public async Task<List<GroupInfo>> GetDeviceByGroup(string groupsID, bool getInfo)
    {
        var groups = await Groups(groupsID).ToListAsync();
        var ids = groups.Select(g => g.ID).ToList();
        var rows = await (from r in db.GroupInfoDevice where ids.Contains(r.GroupID) join d in db.PandaDevice on r.DeviceCode equals d.Code into ds
                          from d in ds.DefaultIfEmpty() select new { r, d }).ToListAsync();
        groups.ForEach(g => g.Devices = rows.Where(x => x.r.GroupID == g.ID)
            .Select(x => getInfo && x.d != null ? x.d.As<DeviceModel>() : new DeviceModel { Code = x.r.DeviceCode }).ToList());
        return groups;
    }

    public async Task<List<GroupInfo>> GetUsersByGroup(string groupIds)
    {
        var groups = await Groups(groupIds).ToListAsync();
        var ids = groups.Select(g => g.ID).ToList();
        var rows = await (from r in db.GroupInfoUser where ids.Contains(r.GroupID) join u in db.PandaUser on r.UserID equals u.ID select new { r.GroupID, u }).ToListAsync();
        groups.ForEach(g => g.Users = rows.Where(x => x.GroupID == g.ID).Select(x => x.u).ToList());
        return groups;
    }

    public async Task<List<DeviceModel>> GetDevicesByUser(int userId, string deviceTypes)
    {
        var types = deviceTypes?.Split(',');
        var codes = from u in db.GroupInfoUser where u.UserID == userId join d in db.GroupInfoDevice on u.GroupID equals d.GroupID select d.DeviceCode;
        return (await db.PandaDevice.Where(d => codes.Contains(d.Code) && (types == null || types.Contains(d.DeviceType))).ToListAsync())
            .Select(d => d.As<DeviceModel>()).ToList();
    }

    public async Task GroupRelateUsers(UserGroup userList)
    {
        db.RemoveRange(db.GroupInfoUser.Where(u => u.GroupID == userList.GroupID));
        await db.Save(userList.UserIDs.Select(id => new GroupInfoUser { GroupID = userList.GroupID, UserID = id }).ToArray());
    }

    public async Task GroupRelateDevices(DeviceGroup groupList)
    {
        db.RemoveRange(db.GroupInfoDevice.Where(d => d.GroupID == groupList.GroupID));
        await db.Save(groupList.DeviceCodes.Select(c => new GroupInfoDevice { GroupID = groupList.GroupID, DeviceCode = c }).ToArray());
    }

    private IQueryable<GroupInfo> Groups(string ids)
    {
        var list = (ids ?? "").Split(',', System.StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();
        return db.GroupInfo.Where(g => list.Count == 0 || list.Contains(g.ID)).OrderBy(g => g.ID);
    }
}
