/*
 * Mobile query and result models built on UserScope. The paged queries default to page 1 with 20
 * rows.
 */
namespace Panda.Monitor.ApplicationCore;

public class IndicatorStatusStatic : UserScope
{
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
}

public class Q_RealIndicator : IndicatorStatusStatic
{
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class IndicatorDevice
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string BelongArea { get; set; }
    /// <summary>
    /// Coordinates, value, unit and time can all be left unset for a device.
    /// </summary>
    public double? Lon { get; set; }
    public double? Lat { get; set; }
    public double? Value { get; set; }
    public string Unit { get; set; }
    public DateTime? Time { get; set; }
    public string State { get; set; }
}

public class DateScope : UserScope
{
    public string DeviceType { get; set; }
    /// <summary>
    /// Dates are kept as strings here, not DateTime, so the receiving service must parse them.
    /// </summary>
    public string DateFrom { get; set; }
    public string DateTo { get; set; }
}

public class Q_AlarmStatic : DateScope
{
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class AlarmStatic
{
    public string Area { get; set; }
    public int Count { get; set; }
}
