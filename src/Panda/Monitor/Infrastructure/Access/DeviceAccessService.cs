/*
 * Manages device access groups. Each group links users and device codes through relation rows, and
 * every listing and statistic here starts from those links. Users and Devices are the two shared
 * filters. Devices loads the matching devices, marks each one online or offline, and feeds the
 * listing, statistics, Excel export and per-type counts. SaveAccessInfo replaces a group's links,
 * while ImportAccessDevice only adds the missing ones.
 */
using MiniExcelLibs;

namespace Panda.Monitor.Infrastructure;

public class DeviceAccessService(BaseDBContext db) : IDeviceAccessService
{
    /// <summary>
    /// A null name or device code, or a userID of zero or less, switches that filter off. When
    /// userAccess is false, only groups the login user created or belongs to are returned.
    /// </summary>
    public Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, int pageIndex, int pageSize) =>
        Task.FromResult(db.DeviceAccessGroup.Where(g => (groupName == null || g.Name.Contains(groupName))
            && (userID <= 0 || db.DeviceAccessUser.Any(u => u.GroupID == g.ID && u.UserID == userID))
            && (deviceCode == null || db.DeviceAccessDevice.Any(d => d.GroupID == g.ID && d.DeviceCode == deviceCode))
            && (userAccess || g.CreateUserID == loginUserId || db.DeviceAccessUser.Any(u => u.GroupID == g.ID && u.UserID == loginUserId)))
            .OrderBy(g => g.ID).ToPagedList(pageIndex, pageSize));

    /// <summary>
    /// A deptID of zero or less matches every department.
    /// </summary>
    public Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query, int pageIndex, int pageSize) =>
        Task.FromResult(Users(groupID, deviceCode, query).Where(u => deptID <= 0 || u.DeptID == deptID).Select(u => u.As<UserList>()).ToPagedList(pageIndex, pageSize));

    /// <summary>
    /// With group 0, Users returns every user in any group that contains deviceCode.
    /// </summary>
    public Task<PagedList<UserList>> GetDeviceAllUsers(string deviceCode, string deptName, string query, int pageIndex, int pageSize) =>
        Task.FromResult(Users(0, deviceCode, query).Where(u => deptName == null || u.DeptName == deptName).Select(u => u.As<UserList>()).ToPagedList(pageIndex, pageSize));

    // without a group or user, a non-administrator sees its own devices
    public Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, int pageIndex, int pageSize, string state, string queryField)
    {
        // Example: with userID 0 and userAccess true, the ID passed is 0, not loginUserId.
        var list = Devices(groupID, userID > 0 || userAccess ? userID : loginUserId, deviceType, query, queryField);
        // The online and offline counts cover the whole list before the state filter. Filtering by
        // "在线" still reports both counts.
        return Task.FromResult(new GroupDeviceInfoAll { OnlineCount = list.Count(d => d.Online), OfflineCount = list.Count(d => !d.Online),
            Devices = list.Where(d => Is(d, state)).ToPagedList(pageIndex, pageSize) });
    }

    public Task<PagedList<GroupDeviceInfo>> GetUserAllDevices(int userID, string deviceType, string query, int pageIndex, int pageSize) =>
        Task.FromResult(Devices(0, userID, deviceType, query, null).ToPagedList(pageIndex, pageSize));

    /// <summary>
    /// Returns true when RemoveWhere reports more than zero affected rows across the group and its
    /// relation rows.
    /// </summary>
    public async Task<bool> DeleteGroup(int groupID, int userID) => await db.RemoveWhere(db.DeviceAccessGroup.Where(g => g.ID == groupID),
        db.DeviceAccessUser.Where(u => u.GroupID == groupID), db.DeviceAccessDevice.Where(d => d.GroupID == groupID)) > 0;

    public async Task<int> SaveAccessInfo(int userID, bool userAccess, DeviceAccessGroup data)
    {
        // Keeps the creator of an existing group. The read is untracked so it does not clash with
        // the tracked data entity. A new group, which has no row, takes userID.
        data.CreateUserID = db.DeviceAccessGroup.AsNoTracking().FirstOrDefault(g => g.ID == data.ID)?.CreateUserID ?? userID;
        // The group is saved first so that a new group has its ID before relation rows refer to
        // it.
        await db.Save(data);
        // All member and device links are dropped and rebuilt from the payload. A null list leaves
        // the group with no links of that kind.
        db.RemoveRange(db.DeviceAccessUser.Where(u => u.GroupID == data.ID));
        db.RemoveRange(db.DeviceAccessDevice.Where(d => d.GroupID == data.ID));
        await db.Save([.. (data.UserIDs ?? []).Select(u => new DeviceAccessUser { GroupID = data.ID, UserID = u }),
            .. (data.DeviceCodes ?? []).Select(c => new DeviceAccessDevice { GroupID = data.ID, DeviceCode = c })]);
        return data.ID;
    }

    // groupKey is a user ID, device code or group ID as groupType says
    public Task<List<DeviceGroupNum>> GetAccessStatistic(string groupKey, string groupType, string statisticType, string query)
    {
        // A key that is not a number, such as a device code, parses to 0.
        int.TryParse(groupKey, out var id);
        // Counting users groups them by department; otherwise devices are grouped by type. When
        // groupType is "设备", group 0 makes Users match on the device code. When groupType is "用户",
        // the ID is used as a user ID for the visible-device lookup, and otherwise as a group ID.
        return Count<DeviceGroupNum>(statisticType == "用户" ? Users(groupType == "设备" ? 0 : id, groupKey, query).Select(u => u.DeptName)
            : Devices(groupType == "用户" ? 0 : id, groupType == "用户" ? id : 0, null, query, null).Select(d => d.DeviceType));
    }

    public Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField) =>
        Count<DeviceTypeNum>(Devices(groupID, userID, deviceType, query, queryField).Select(d => d.DeviceType));

    public Task<(Stream stream, string fileName)> ExportAccessDeviceList(int groupID, int userID, string deviceType, string query, string state, string queryField)
    {
        var s = new MemoryStream();
        // MiniExcel writes the filtered devices into the memory stream as a workbook.
        s.SaveAs(Devices(groupID, userID, deviceType, query, queryField).Where(d => Is(d, state)));
        // The stream is rewound so that the caller reads it from the start. The caller owns it.
        s.Position = 0;
        return Task.FromResult<(Stream, string)>((s, "授权设备.xlsx"));
    }

    public async Task<string> ImportAccessDevice(int groupID, int userID, Stream file)
    {
        // Reads column A from the second row on, skipping the header row. Empty cells are dropped,
        // as are repeated codes.
        var codes = file.Query(startCell: "A2").Select(r => $"{r.A}").Where(c => c != "").Distinct().ToList();
        // Only codes that match an existing device go on to be linked.
        var known = await db.PandaDevice.Where(d => codes.Contains(d.Code)).Select(d => d.Code).ToListAsync();
        var had = db.DeviceAccessDevice.Where(d => d.GroupID == groupID).Select(d => d.DeviceCode);
        // Codes the group already holds are skipped, so re-importing the same sheet adds nothing.
        // Existing links are never removed.
        var added = await db.Save([.. known.Except(had).Select(c => new DeviceAccessDevice { GroupID = groupID, DeviceCode = c })]);
        // The message reports the value db.Save returned and lists the codes that matched no
        // device.
        return $"成功导入{added}个设备；未知设备编码：{string.Join(",", codes.Except(known))}";
    }

    /// <summary>
    /// With groupID above zero, matches members of that group. Otherwise it matches users in any
    /// group that contains deviceCode. The text query is checked against name, account or phone.
    /// </summary>
    private IQueryable<PandaUser> Users(int groupID, string deviceCode, string query) =>
        db.PandaUser.OrderBy(u => u.ID).Where(u => db.DeviceAccessUser.Any(a => a.UserID == u.ID && (groupID > 0 ? a.GroupID == groupID
            : db.DeviceAccessDevice.Any(d => d.GroupID == a.GroupID && d.DeviceCode == deviceCode)))
            && (query == null || u.Name.Contains(query) || u.Account.Contains(query) || u.Phone.Contains(query)));

    private List<GroupDeviceInfo> Devices(int groupID, int userID, string deviceType, string query, string queryField)
    {
        // Without a group, devices come from VisibleDevices for userID. A null deviceType keeps
        // every type.
        var q = (groupID > 0 ? db.PandaDevice.Where(d => db.DeviceAccessDevice.Any(a => a.GroupID == groupID && a.DeviceCode == d.Code))
            : db.VisibleDevices(userID, true)).Where(d => deviceType == null || d.DeviceType == deviceType);
        // When both query and queryField are given, the search applies to that named column, which
        // must be a string property. Otherwise it matches on code or name.
        q = query == null || queryField == null ? q.Where(d => query == null || d.Code.Contains(query) || d.Name.Contains(query)) : q.Where(d => EF.Property<string>(d, queryField).Contains(query));
        var list = q.OrderBy(d => d.Code).ToList();
        // Online state is fetched in one call for all listed codes, after the list has been
        // loaded.
        var online = db.OnlineCodes(list.Select(d => d.Code));
        return list.Select(d => d.As<GroupDeviceInfo>().With(g => g.Online = online.Contains(d.Code))).ToList();
    }

    /// <summary>
    /// A null state accepts every device. "在线" keeps online devices, and any other value keeps
    /// offline ones.
    /// </summary>
    private static bool Is(GroupDeviceInfo d, string state) => state == null || d.Online == (state == "在线");

    /// <summary>
    /// Example: keys A, B, A give A with count 2 and B with count 1, listed in order of first
    /// appearance.
    /// </summary>
    private static Task<List<T>> Count<T>(IEnumerable<string> keys) where T : DeviceGroupNum, new() =>
        Task.FromResult(keys.GroupBy(k => k).Select(g => new T { Name = g.Key, Count = g.Count() }).ToList());
}
