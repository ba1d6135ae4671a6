using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

// userAccess：登录用户是否系统管理员
public class DeviceAccessService(BaseDBContext db) : IDeviceAccessService
{
    public Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, int pageIndex, int pageSize) =>
        Task.FromResult(db.DeviceAccessGroup.Where(g => (groupName == null || g.Name.Contains(groupName))
            && (userID <= 0 || db.DeviceAccessUser.Any(u => u.GroupID == g.ID && u.UserID == userID))
            && (deviceCode == null || db.DeviceAccessDevice.Any(d => d.GroupID == g.ID && d.DeviceCode == deviceCode))
            && (userAccess || g.CreateUserID == loginUserId || db.DeviceAccessUser.Any(u => u.GroupID == g.ID && u.UserID == loginUserId)))
            .OrderBy(g => g.ID).ToPagedList(pageIndex, pageSize));

    public Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query, int pageIndex, int pageSize) =>
        UserPage(Users(groupID, deviceCode, query).Where(u => deptID <= 0 || u.DeptID == deptID), pageIndex, pageSize);

    public Task<PagedList<UserList>> GetDeviceAllUsers(string deviceCode, string deptName, string query, int pageIndex, int pageSize) =>
        UserPage(Users(0, deviceCode, query).Where(u => deptName == null || u.DeptName == deptName), pageIndex, pageSize);

    public Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, int pageIndex, int pageSize, string state, string queryField)
    {
        var list = WithState(Devices(groupID, Who(userID, loginUserId, userAccess), deviceType, query, queryField));
        return Task.FromResult(new GroupDeviceInfoAll { OnlineCount = list.Count(d => d.Online), OfflineCount = list.Count(d => !d.Online),
            Devices = list.Where(d => Is(d, state)).ToPagedList(pageIndex, pageSize) });
    }

    public Task<PagedList<GroupDeviceInfo>> GetUserAllDevices(int userID, string deviceType, string query, int pageIndex, int pageSize) =>
        Task.FromResult(WithState(Devices(0, userID, deviceType, query, null)).ToPagedList(pageIndex, pageSize));

    public async Task<bool> DeleteGroup(int groupID, int userID) => await db.RemoveWhere(db.DeviceAccessGroup.Where(g => g.ID == groupID),
        db.DeviceAccessUser.Where(u => u.GroupID == groupID), db.DeviceAccessDevice.Where(d => d.GroupID == groupID)) > 0;

    public async Task<int> SaveAccessInfo(int userID, bool userAccess, DeviceAccessGroup data)
    {
        var g = await db.DeviceAccessGroup.FindAsync(data.ID) ?? new DeviceAccessGroup { CreateUserID = userID };
        g.Name = data.Name;
        await db.Save(g);
        db.RemoveRange(db.DeviceAccessUser.Where(u => u.GroupID == g.ID));
        db.RemoveRange(db.DeviceAccessDevice.Where(d => d.GroupID == g.ID));
        await db.Save((data.UserIDs ?? new()).Select(u => new DeviceAccessUser { GroupID = g.ID, UserID = u })
            .Concat<object>((data.DeviceCodes ?? new()).Select(c => new DeviceAccessDevice { GroupID = g.ID, DeviceCode = c })).ToArray());
        return g.ID;
    }

    // groupKey随groupType为用户ID、设备编码或权限组ID；statisticType为用户时按部门计人数，否则按类型计设备数
    public Task<List<DeviceGroupNum>> GetAccessStatistic(string groupKey, string groupType, string statisticType, string query)
    {
        int.TryParse(groupKey, out var id);
        return statisticType == "用户" ? Count<DeviceGroupNum>(Users(groupType == "设备" ? 0 : id, groupKey, query).Select(u => u.DeptName))
            : Count<DeviceGroupNum>(Devices(groupType == "用户" ? 0 : id, groupType == "用户" ? id : 0, null, query, null).Select(d => d.DeviceType));
    }

    public Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField) =>
        Count<DeviceTypeNum>(Devices(groupID, Who(userID, loginUserId, userAccess), deviceType, query, queryField).Select(d => d.DeviceType));

    public Task<(Stream stream, string fileName)> ExportAccessDeviceList(int groupID, int userID, string deviceType, string query, string state, string queryField)
    {
        var s = new MemoryStream();
        s.SaveAs(WithState(Devices(groupID, userID, deviceType, query, queryField)).Where(d => Is(d, state))
            .Select(d => new { d.Code, d.Name, d.DeviceType, d.Address, d.Online }));
        s.Position = 0;
        return Task.FromResult<(Stream, string)>((s, "授权设备.xlsx"));
    }

    public async Task<string> ImportAccessDevice(int groupID, int userID, Stream file)
    {
        var codes = file.Query(true).Select(r => ((IDictionary<string, object>)r).Values.First()?.ToString()).Where(c => !string.IsNullOrEmpty(c)).Distinct().ToList();
        var known = await db.PandaDevice.Where(d => codes.Contains(d.Code)).Select(d => d.Code).ToListAsync();
        var had = db.DeviceAccessDevice.Where(d => d.GroupID == groupID).Select(d => d.DeviceCode);
        var added = await db.Save(known.Except(had).Select(c => new DeviceAccessDevice { GroupID = groupID, DeviceCode = c }).ToArray());
        return $"成功导入{added}个设备；未知设备编码：{string.Join(",", codes.Except(known))}";
    }

    private IQueryable<PandaUser> Users(int groupID, string deviceCode, string query) =>
        db.PandaUser.Where(u => db.DeviceAccessUser.Any(a => a.UserID == u.ID && (groupID > 0 ? a.GroupID == groupID
            : db.DeviceAccessDevice.Any(d => d.GroupID == a.GroupID && d.DeviceCode == deviceCode)))
            && (query == null || u.Name.Contains(query) || u.Account.Contains(query) || u.Phone.Contains(query)));

    private static Task<PagedList<UserList>> UserPage(IQueryable<PandaUser> users, int pageIndex, int pageSize) =>
        Task.FromResult(users.OrderBy(u => u.ID).AsEnumerable().Select(u => u.As<UserList>()).ToPagedList(pageIndex, pageSize));

    // 未指定组和用户时，非管理员看自己的授权设备
    private static int Who(int userID, int loginUserId, bool userAccess) => userID > 0 || userAccess ? userID : loginUserId;

    // 权限组（或用户经全部权限组，都为0时全部）的设备；queryField为模糊查询的字段
    private IQueryable<PandaDevice> Devices(int groupID, int userID, string deviceType, string query, string queryField)
    {
        var q = (groupID > 0 ? db.PandaDevice.Where(d => db.DeviceAccessDevice.Any(a => a.GroupID == groupID && a.DeviceCode == d.Code))
            : db.VisibleDevices(userID, true)).Where(d => deviceType == null || d.DeviceType == deviceType);
        return query == null ? q : queryField == null ? q.Where(d => d.Code.Contains(query) || d.Name.Contains(query))
            : q.Where(d => EF.Property<string>(d, queryField).Contains(query));
    }

    private List<GroupDeviceInfo> WithState(IQueryable<PandaDevice> devices)
    {
        var list = devices.OrderBy(d => d.Code).ToList();
        var online = db.OnlineCodes(list.Select(d => d.Code));
        return list.Select(d => { var g = d.As<GroupDeviceInfo>(); g.Online = online.Contains(d.Code); return g; }).ToList();
    }

    private static bool Is(GroupDeviceInfo d, string state) => string.IsNullOrEmpty(state) || d.Online == (state == "在线");

    private static Task<List<T>> Count<T>(IQueryable<string> keys) where T : DeviceGroupNum, new() =>
        keys.GroupBy(k => k).Select(g => new T { Name = g.Key, Count = g.Count() }).ToListAsync();
}
