/*
 * Alarm view shapes: a record with its device name, per-sensor alarm counts, an alarm with related
 * records, a sensor reading with limits and an alarm flag, and search parameters. The search
 * parameters build up from device types and user scope to real-time paging and a history time
 * range.
 */
namespace Panda.Monitor.ApplicationCore;

public class AlarmRecordModel : AlarmRecord
{
    public string DeviceName { get; set; }
}

public class AlarmListModel
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string SensorName { get; set; }
    public int Count { get; set; }
}

public class AlarmInfo
{
    public AlarmRecordModel Alarm { get; set; }
    public List<AlarmRecordModel> Relations { get; set; }
}

public class AlarmMonitoringModel : DeviceSensor
{
    public double? UpperLimit { get; set; }
    public double? LowerLimit { get; set; }
    public bool IsAlarm { get; set; }
}

public class AlarmSchemeModel : AlarmSchemeSearch
{
    public List<SensorAlarmInfo> Rules { get; set; }
}

public class AlarmSchemeSearch
{
    public string DeviceType { get; set; }
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
}

public class AlarmSensorNameSearch
{
    public string DeviceTypes { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}

public class AlarmRealTimeSearch : AlarmSensorNameSearch
{
    public List<string> DeviceCodes { get; set; }
    public string QueryInfo { get; set; }
    public int? Level { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

/// <summary>
/// The times are plain strings here, so parsing falls to whoever handles the search.
/// </summary>
public class AlarmHistorySearch : AlarmRealTimeSearch
{
    public string StartTime { get; set; }
    public string EndTime { get; set; }
}
