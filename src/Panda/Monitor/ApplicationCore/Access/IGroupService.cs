/*
 * Declares group queries and two relate calls, each taking a group ID with its user IDs or device
 * codes.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IGroupService
{
    Task<PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string groupName, int pageIndex, int pageSize);
    Task<bool> DeleteGroup(int groupID);
    Task<List<GroupInfo>> GetDeviceByGroup(string groupsID, bool getInfo);
    Task<List<GroupInfo>> GetUsersByGroup(string groupIds);
    Task<List<DeviceModel>> GetDevicesByUser(int userId, string deviceTypes);
    Task GroupRelateUsers(UserGroup userList);
    Task GroupRelateDevices(DeviceGroup groupList);
}
