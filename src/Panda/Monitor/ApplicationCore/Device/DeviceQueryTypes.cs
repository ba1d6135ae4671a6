/*
 * Query parameter shapes for device lists, trees, reports and logs, built by inheritance so that
 * each type adds a few filters to a shared base. Two families exist side by side: PascalCase types
 * rooted in UserScope and PageParam, and lower-camel types rooted in Q_Paging. The two families
 * name the same page, user and access ideas with different letter case.
 */
namespace Panda.Monitor.ApplicationCore;

public class UserScope
{
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}

public class UserQuery : UserScope
{
    public string QueryInfo { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class DeviceStatisSearch : UserScope
{
    public string DeviceTypes { get; set; }
}

public class Q_DeviceTree : UserQuery
{
    public string DeviceTypes { get; set; }
}

public class EquipmentInfoSearch : UserQuery
{
    public string DeviceType { get; set; }
}

public class DeviceRealInfoSearch : EquipmentInfoSearch
{
    public string OnlineState { get; set; }
}

public class Q_RealDataBySensor : EquipmentInfoSearch
{
    public string SensorName { get; set; }
}

/// <summary>
/// Adds nothing to EquipmentInfoSearch; it is a separate type with identical members.
/// </summary>
public class DeviceCheckedSearch : EquipmentInfoSearch
{
}

public class EquipmentReportSearch : EquipmentInfoSearch
{
    public string SensorNames { get; set; }
}

public class Q_Paging
{
    public int pageIndex { get; set; }
    public int pageSize { get; set; }
}

public class Q_UserPaging : Q_Paging
{
    public string queryInfo { get; set; }
    public int userID { get; set; }
    public bool userAccess { get; set; }
}

public class AccountFieldParam
{
    public string accountName { get; set; }
    public List<string> fields { get; set; }
}

/// <summary>
/// accountFieldParams pairs each account name with a list of field names.
/// </summary>
public class Q_DeviceRealInfo : Q_UserPaging
{
    public List<AccountFieldParam> accountFieldParams { get; set; }
    public string orderField { get; set; }
    public string direction { get; set; }
}

public class Q_DeviceState : Q_UserPaging
{
    public string deviceType { get; set; }
    public string fields { get; set; }
    public string onlineState { get; set; }
    /// <summary>
    /// Sort fields and direction travel together in one string here, while Q_DeviceRealInfo keeps
    /// orderField and direction apart.
    /// </summary>
    public string sortFieldsAndDirection { get; set; }
    public string belongArea { get; set; }
    public string belongWater { get; set; }
}

public class SensorStream
{
    public string deviceCode { get; set; }
    public string sensorName { get; set; }
}

public class Q_SensorsData
{
    /// <summary>
    /// Each entry names one device code and one sensor name, so a request can mix sensors from
    /// several devices.
    /// </summary>
    public List<SensorStream> stream { get; set; }
}

public class Q_DeviceHisReport : Q_Paging
{
    public string statType { get; set; }
    /// <summary>
    /// Defaults to 60 unless the caller sends another value.
    /// </summary>
    public int interval { get; set; } = 60;
    public string accountName { get; set; }
    /// <summary>
    /// Device codes and sensor names come as single strings, unlike the list in Q_SensorsData.
    /// </summary>
    public string deviceCodes { get; set; }
    public string sensorNames { get; set; }
    public string dateFrom { get; set; }
    public string dateTo { get; set; }
}

public class Q_DeviceReport : Q_DeviceHisReport
{
    public string queryInfo { get; set; }
    public int userID { get; set; }
    public bool userAccess { get; set; }
}

public class Q_DeviceReports : Q_Paging
{
    /// <summary>
    /// Each inner query keeps its own pageIndex and pageSize from Q_Paging, in addition to the
    /// outer pair.
    /// </summary>
    public List<Q_DeviceReport> querys { get; set; }
}

public class OperationLogSearch : PageParam
{
    public string DeviceCode { get; set; }
    public string StartTime { get; set; }
    public string EndTime { get; set; }
}

/// <summary>
/// QueryRunLog and ExportRunLog add no members, so both carry exactly the OperationLogSearch
/// filters.
/// </summary>
public class QueryRunLog : OperationLogSearch
{
}

public class ExportRunLog : QueryRunLog
{
}

public class PumpLogSearch : OperationLogSearch
{
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
}

public class DeviceRunLogSearch : PumpLogSearch
{
}

public class DeviceMonitorSerach : OperationLogSearch
{
    public string DeviceType { get; set; }
    public string DeviceCodes { get; set; }
    public string SensorNames { get; set; }
}

public class DeviceHisSearch
{
    public string DeviceType { get; set; }
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    /// <summary>
    /// Unlike the string times in OperationLogSearch, these are nullable DateTime values.
    /// </summary>
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
}

public class PredictSearch
{
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    public string StartTime { get; set; }
    public string EndTime { get; set; }
}
