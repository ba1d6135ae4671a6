/*
 * Platform overview contract: IoT and VMS device totals, platform counts, VMS logs, device receive
 * logs with their filter choices, and a performance snapshot.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IUnifiedAccessService
{
    Task<IotDevices> GetIotDevieSum(int userID, bool userAccess);
    Task<PlatformSum> GetPlatformSum();
    Task<List<VmsLog>> GetVmsList(int userID, bool userAccess);
    Task<VmsDevices> GetVmsStatic(int userID, bool userAccess);
    /// <summary>
    /// The only member that is synchronous.
    /// </summary>
    PerformaceMonitor PerformanceMonitoring();
    Task<PagedList<DeviceReceiveLog>> GetDeviceReciveLog(string type, string subclass, DateTime? dateFrom, DateTime? dateTo, string name, int userID, bool userAccess, int pageIndex, int pageSize);
    Task<List<LogSelect>> GetLogSelect();
}
