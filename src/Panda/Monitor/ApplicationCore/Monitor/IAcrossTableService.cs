/*
 * Contract for cross-table device statistics by status, and for exporting device real-time data,
 * which is returned as a string.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IAcrossTableService
{
    Task<List<DeviceSumStatus>> DevicesStatisAnalysis(Q_DevicesStatisAnalysis query);
    Task<string> ExportDeviceRealInfo(AccountFieldParamData paramData);
}
