/*
 * Maintains plain device groups, their member users and their device codes. Groups turns an
 * optional comma-separated ID list into an ordered group query, and every lookup here builds on
 * it. Each loads those groups and fills a property on each one, issuing one query per group. The
 * relate calls replace a group's whole member or device set.
 */
namespace Panda.Monitor.Infrastructure;

public class GroupService(BaseDBContext db) : IGroupService
{
    /// <summary>
    /// A null groupIDs returns all groups, ordered by ID before paging.
    /// </summary>
    public Task<PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string groupName, int pageIndex, int pageSize) =>
        Task.FromResult(Groups(groupIDs).Where(g => groupName == null || g.Name.Contains(groupName)).ToPagedList(pageIndex, pageSize));

    public async Task<bool> DeleteGroup(int groupID) => await db.RemoveWhere(db.GroupInfo.Where(g => g.ID == groupID),
        db.GroupInfoUser.Where(u => u.GroupID == groupID), db.GroupInfoDevice.Where(d => d.GroupID == groupID)) > 0;

    /// <summary>
    /// The left join keeps relation rows whose code matches no device. Those rows, and every row
    /// when getInfo is false, carry only the code.
    /// </summary>
    public Task<List<GroupInfo>> GetDeviceByGroup(string groupsID, bool getInfo) =>
        Each(groupsID, g => g.Devices = (from r in db.GroupInfoDevice where r.GroupID == g.ID
            join d in db.PandaDevice on r.DeviceCode equals d.Code into ds from d in ds.DefaultIfEmpty()
            select getInfo && d != null ? d.As<DeviceModel>() : new DeviceModel { Code = r.DeviceCode }).ToList());

    public Task<List<GroupInfo>> GetUsersByGroup(string groupIds) =>
        Each(groupIds, g => g.Users = db.PandaUser.Where(u => db.GroupInfoUser.Any(r => r.GroupID == g.ID && r.UserID == u.ID)).ToList());

    public Task<List<DeviceModel>> GetDevicesByUser(int userId, string deviceTypes)
    {
        // A null deviceTypes skips the type filter. Devices are those linked to any group the user
        // belongs to.
        var types = deviceTypes?.Split(',');
        return db.PandaDevice.Where(d => db.GroupInfoUser.Any(u => u.UserID == userId && db.GroupInfoDevice.Any(r => r.GroupID == u.GroupID && r.DeviceCode == d.Code))
            && (types == null || types.Contains(d.DeviceType))).Select(d => d.As<DeviceModel>()).ToListAsync();
    }

    public async Task GroupRelateUsers(UserGroup userList)
    {
        // Existing memberships are removed and the given IDs inserted, so a list that leaves out a
        // user unlinks that user.
        db.RemoveRange(db.GroupInfoUser.Where(u => u.GroupID == userList.GroupID));
        await db.Save([.. userList.UserIDs.Select(id => new GroupInfoUser { GroupID = userList.GroupID, UserID = id })]);
    }

    public async Task GroupRelateDevices(DeviceGroup groupList)
    {
        // Same replace-all rule as for users, applied to device codes.
        db.RemoveRange(db.GroupInfoDevice.Where(d => d.GroupID == groupList.GroupID));
        await db.Save([.. groupList.DeviceCodes.Select(c => new GroupInfoDevice { GroupID = groupList.GroupID, DeviceCode = c })]);
    }

    private async Task<List<GroupInfo>> Each(string ids, Action<GroupInfo> fill) => (await Groups(ids).ToListAsync()).Select(g => g.With(fill)).ToList();

    private IQueryable<GroupInfo> Groups(string ids)
    {
        // Example: "3,7" gives [3, 7]. int.Parse throws on any entry that is not a number,
        // including an empty one.
        var list = ids?.Split(',').Select(int.Parse).ToList();
        return db.GroupInfo.Where(g => list == null || list.Contains(g.ID)).OrderBy(g => g.ID);
    }
}
