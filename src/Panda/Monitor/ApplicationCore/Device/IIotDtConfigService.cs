/*
 * Contract that returns device types, either flat or as a tree, with user and display options
 * passed as parameters.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IIotDtConfigService
{
    Task<List<DeviceType>> GetDeviceTypes(string query, bool isTree, int userID, bool userAccess, bool IsShowCount, bool IsDeviceLegend);
}
