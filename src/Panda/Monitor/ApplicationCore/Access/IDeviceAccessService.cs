/*
 * Declares the asynchronous operations on device-access groups: listing groups and their users and
 * devices page by page, deleting and saving a group, per-user and per-device lookups, statistics,
 * and exporting to or importing from a stream.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IDeviceAccessService
{
    Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, int pageIndex, int pageSize);
    Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query, int pageIndex, int pageSize);
    Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, int pageIndex, int pageSize, string state, string queryField);
    Task<bool> DeleteGroup(int groupID, int userID);
    /// <summary>
    /// Takes the whole DeviceAccessGroup, whose UserIDs and DeviceCodes lists are not mapped
    /// columns, and returns an int.
    /// </summary>
    Task<int> SaveAccessInfo(int userID, bool userAccess, DeviceAccessGroup data);
    Task<PagedList<GroupDeviceInfo>> GetUserAllDevices(int userID, string deviceType, string query, int pageIndex, int pageSize);
    Task<PagedList<UserList>> GetDeviceAllUsers(string deviceCode, string deptName, string query, int pageIndex, int pageSize);
    Task<List<DeviceGroupNum>> GetAccessStatistic(string groupKey, string groupType, string statisticType, string query);
    Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField);
    /// <summary>
    /// Returns the file content and its name together as one tuple, so the caller gets both from a
    /// single await.
    /// </summary>
    Task<(Stream stream, string fileName)> ExportAccessDeviceList(int groupID, int userID, string deviceType, string query, string state, string queryField);
    Task<string> ImportAccessDevice(int groupID, int userID, Stream file);
}
