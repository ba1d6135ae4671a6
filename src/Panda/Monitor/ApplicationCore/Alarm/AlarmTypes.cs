/*
 * Alarm scheme shapes. An AlarmSchem row names a scheme and its scope, AlarmInfoDetail rows point
 * back to it through SchemeID and hold per-sensor limits, level and message, and AlarmSchemeInfo
 * joins a scheme with its details. SensorAlarmInfo adds the scheme name to a detail, and
 * AlarmReturnInfo groups such rules under one sensor name.
 */
namespace Panda.Monitor.ApplicationCore;

public class AlarmSchem
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string DeviceType { get; set; }
    public string AlarmType { get; set; }
    public string DeviceCodes { get; set; }
    public string GroupNames { get; set; }
    public bool State { get; set; }
}

public class AlarmInfoDetail
{
    public int ID { get; set; }
    public int SchemeID { get; set; }
    public string SensorName { get; set; }
    public string TagName { get; set; }
    /// <summary>
    /// Both limits are nullable, so a rule may set only an upper bound, only a lower bound, or
    /// neither.
    /// </summary>
    public double? UpperLimit { get; set; }
    public double? LowerLimit { get; set; }
    public int Level { get; set; }
    public string AlarmType { get; set; }
    public string Message { get; set; }
}

public class AlarmSchemeInfo : AlarmSchem
{
    public List<AlarmInfoDetail> Details { get; set; }
}

public class SensorAlarmInfo : AlarmInfoDetail
{
    public string SchemeName { get; set; }
}

public class AlarmReturnInfo
{
    public string SensorName { get; set; }
    public List<SensorAlarmInfo> Rules { get; set; }
}

public class IndecatorM
{
    public string DeviceCode { get; set; }
    public string IndexName { get; set; }
}

public class AlarmEvent
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class RepairOrder
{
    public int ID { get; set; }
    public int AlarmID { get; set; }
    public string DeviceCode { get; set; }
    public string Content { get; set; }
    public string Creator { get; set; }
    public DateTime CreateTime { get; set; }
}
