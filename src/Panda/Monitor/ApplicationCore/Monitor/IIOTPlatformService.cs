/*
 * Device control contract: a paged list of controllable devices, control type lists, and reading
 * and saving control permissions by user or role.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IIOTPlatformService
{
    Task<PagedList<DeviceControlInfo>> DeviceControlList(string accountTypes, string controlType, string queryWhere, int pageIndex, int pageSize, int userID, bool userAccess);
    Task<List<TypeInfo>> GetControlList(string typeName);
    Task<List<ControllerRole>> GetControlRole(int? UserID, int? RoleID);
    Task SaveControlRole(string option, ControllerConf conf);
}
