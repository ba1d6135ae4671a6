/*
 * Leakage analysis over a date range: an overall rate and a paged breakdown per device. Both read
 * flow from the sensor names passed in totalFlowName and instanceFlowName.
 */
namespace Panda.Monitor.ApplicationCore;

public interface ILeakageService
{
    Task<TotalLeakage> GetTotalLeakageRate(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string totalFlowName, string instanceFlowName);
    Task<PagedList<LeakageData>> GetDeviceLeakageAnalysis(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string queryInfo, string sortFields, int pageIndex, int pageSize, string totalFlowName, string instanceFlowName);
}
