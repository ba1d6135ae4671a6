/*
 * Query and command parameters for the door services. Paging and period come from base classes, so
 * most queries share PageIndex, PageSize, StartTime and EndTime.
 */
namespace Panda.Monitor.ApplicationCore;

public class PageParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class PeriodParam : PageParam
{
    public DateTime StartTime { get; set; }
    /// <summary>
    /// EndTime defaults to the date part of DateTime.MaxValue, so an unset end covers any later
    /// time. StartTime defaults to DateTime.MinValue.
    /// </summary>
    public DateTime EndTime { get; set; } = DateTime.MaxValue.Date;
}

public class QueryPersonTrackParam : PeriodParam { }

public class QueryPersonTrackRecordParam : PeriodParam
{
    public string UserCode { get; set; }
    public int UnitID { get; set; }
}

public class QueryStaticsParam
{
    /// <summary>
    /// Nullable, so a query can leave the unit out.
    /// </summary>
    public int? UnitID { get; set; }
}

public class AlarmRealTimeParam : PageParam
{
}

public class CodeParam
{
    public string Code { get; set; }
}

public class DoorStatusParam : PeriodParam
{
    public string Code { get; set; }
}

public class QueryRecodeParam : DoorStatusParam
{
    public string Name { get; set; }
}

public class QueryDoorTreeParam
{
    public string Name { get; set; }
}

public class QueryDoorInfoParam : PageParam
{
    public string Name { get; set; }
    public int? UnitID { get; set; }
}

public class DeviceRealInfoParam : QueryDoorInfoParam
{
}

public class SaveDoorInfoParam : DoorInfoResult
{
}

public class QueryDoorUserParam : PageParam
{
    public string Code { get; set; }
}

public class BandDoorDeviceParam
{
    public string DoorCode { get; set; }
    /// <summary>
    /// A single call can bind one door to several devices.
    /// </summary>
    public List<string> DeviceCodes { get; set; }
}

public class SaveDoorUserParam
{
    public string DoorCode { get; set; }
    public List<int> UserIDs { get; set; }
}

// GroupBy: Area by area, otherwise by unit
public class QueryDoorNumParam
{
    public string GroupBy { get; set; }
}

public class DoorControlParam
{
}
