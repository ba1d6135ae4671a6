/*
 * Declares queries for regulation-scheme reports and lists, a source device with its sensors,
 * real-time flow against plan, saving flow values, and yearly permits.
 */
namespace Panda.Monitor.ApplicationCore;

public interface ISourceWaterService
{
    Task<PagedList<DeviceRegulationSchemeSum>> GetDeviceRegulationSchemeReport(string deviceType, string status, string field, string field1, string field2, string deviceCode, int deviceNum, string dateFrom, string dateTo, int pageIndex, int pageSize, int userID, bool userAccess);
    /// <summary>
    /// Targets arrive here as a string array, whereas the report method above takes field1 and
    /// field2.
    /// </summary>
    Task<PagedList<DeviceRuglationSchemeList>> GetDeviceRegulationSchemeList(string deviceType, string status, string field, string[] targets, string deviceCode, string dateFrom, string dateTo, string minFlow, string maxFlow, int pageIndex, int pageSize, int userID, bool userAccess);
    Task<SourceDeviceInfoModel> GetSourceDeviceInfo(string deviceCode);
    Task<FlowRealTimeResult> GetFlowRealTimeResult(FlowRealTimeParam param);
    Task SaveFlowRealTimeData(SaveFlowRealTimeParam param);
    Task<IEnumerable<SourcePermit>> GetPermit(string name, string waterWorksCode, string waterSourceCode, int year);
}
