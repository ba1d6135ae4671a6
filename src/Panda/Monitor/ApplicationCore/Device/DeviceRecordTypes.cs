/*
 * Device record rows. Several derive from DeviceRow and so share an ID and a device code, adding a
 * type, content, time or sensor value for life-cycle entries, corrections, daily stats and remote
 * operations. Notices pair with read rows through NoticeID and UserID, and HisRecord groups
 * history readings for one device and sensor.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Panda.Monitor.ApplicationCore;

public class ControlRole : ControllerConf { }

public class DeviceRow
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
}

public class UserMenuModel
{
    public int ID { get; set; }
    public int UserId { get; set; }
    public string Menus { get; set; }
}

public class NoticeModel
{
    public int ID { get; set; }
    public string Title { get; set; }
    public string Content { get; set; }
    public string Publisher { get; set; }
    public DateTime Time { get; set; }
    /// <summary>
    /// Not a column, so it stays 0 on loaded rows until code sets it.
    /// </summary>
    [NotMapped]
    public int ReadCount { get; set; }
}

public class NoticeInfo : NoticeModel { }

public class NoticeRead
{
    public int ID { get; set; }
    public int NoticeID { get; set; }
    public int UserID { get; set; }
}

public class DeviceLifeCycle : DeviceRow
{
    public string Type { get; set; }
    public string Content { get; set; }
    public DateTime Time { get; set; }
}

public class ErrorCorrectionRecord : DeviceRow
{
    public string SensorName { get; set; }
    public string OperaType { get; set; }
    public DateTime Time { get; set; }
    /// <summary>
    /// Both values are nullable, so either side of a correction may be empty.
    /// </summary>
    public double? OldValue { get; set; }
    public double? NewValue { get; set; }
    public string UserName { get; set; }
    /// <summary>
    /// Stamped with local time when the object is built, separately from Time, which the caller
    /// sets.
    /// </summary>
    public DateTime CreateTime { get; set; } = DateTime.Now;
}

public class DeviceDayStat : DeviceRow
{
    public string SensorName { get; set; }
    public DateTime Day { get; set; }
    public double? Value { get; set; }
}

public class RemoteOperationLog : DeviceRow
{
    public string Content { get; set; }
    public string UserName { get; set; }
    public DateTime OperateTime { get; set; }
}

public class DeviceRunLog : DeviceIndicatorConfig { }

public class StationAttribute
{
    public string DeviceCode { get; set; }
    public Dictionary<string, string> Fields { get; set; }
}

public class HisRecord
{
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    public string UserName { get; set; }
    public List<SensorHistory> Records { get; set; }
}

public class CorrectStatModel : HisRecord
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public double? Value { get; set; }
}
