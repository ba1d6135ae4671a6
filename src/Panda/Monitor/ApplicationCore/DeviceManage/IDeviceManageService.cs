/*
 * Device management part of the partial service interface: create or update, export and import,
 * paged listing, data checks and fixes, detail lookup and field grouping.
 */
namespace Panda.Monitor.ApplicationCore;

public partial interface IDeviceManageService
{
    Task<string> AddOrUpdatePandaDevice(DeviceParam model);
    /// <summary>
    /// Returns the generated content together with a file name, so the caller can serve it as a
    /// named download.
    /// </summary>
    Task<(Stream stream, string fileName)> ExportDeviceInfos(string accountName, string info, string fieldGroup, string dateGroup, DateTime? timeFrom, DateTime? timeTo, string ids, int userID, bool IsData, bool userAccess, bool exportAll);
    Task<string> ImportDeviceInfos(string deviceType, string accountName, Stream file, string userID, string userName, string importGroup, bool isCheck);
    Task<PagedList<DeviceManageModel>> GetDeviceList(string device, int pageSize, int pageIndex, string sorts, string fields, string dataSource, string query, int userID, bool userAccess);
    /// <summary>
    /// CheckDeviceList returns AbnormalDevice entries, and FixDeviceInfo takes a list of the same
    /// type, so a check can feed a fix directly.
    /// </summary>
    Task<List<AbnormalDevice>> CheckDeviceList(string device, string fields);
    Task FixDeviceInfo(List<AbnormalDevice> data);
    Task<List<DeviceDetailInfo>> GetDeviceDetailInfo(string accountName, string deviceType, string name);
    Task<List<FieldValues>> GetDeviceFieldGroup(string accountName, string fields, string querys);
    Task SetAccoutType();
    Task<List<FieldValues>> GetAccountFieldValues(string tableName, string fields);
}
