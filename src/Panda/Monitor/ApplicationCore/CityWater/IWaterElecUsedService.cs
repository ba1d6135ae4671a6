/*
 * Declares water and electricity usage queries: a summed total, counts per energy band, a ranked
 * page and the matching unpaged list, and running-situation pages and grouped statistics.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IWaterElecUsedService
{
    Task<DeviceDataSum> GetWaterElectUsedSum(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names);
    Task<List<EnergySection>> GetDeviceEnergyType(string deviceType, float[] bounds, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string querys, string names);
    Task<PagedList<WaterElectUsedInfo>> GetWaterElectRankReport(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string sortInfo, string fields, int pageIndex, int pageSize, string names);
    /// <summary>
    /// Takes the ranking report's filters without sorting, fields and paging, and returns a plain
    /// list.
    /// </summary>
    Task<List<WaterElectUsedInfo>> WaterElectUsedInfos(string deviceType, string dateType, string dateFrom, string dateTo, int userID, bool userAccess, string deviceCode, string queryInfo, string names);
    Task<PagedList<RunSituation>> GetRunSituationInfo(RunSituationParam param);
    Task<List<RunSituationStaticResult>> GetRunSituationStaticResult(RunSituationStaticParam param);
}
