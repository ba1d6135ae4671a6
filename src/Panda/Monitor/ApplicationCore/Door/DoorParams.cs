namespace Panda.Monitor.ApplicationCore;

public class PeriodParam
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; } = DateTime.MaxValue.Date;
}

public class QueryPersonTrackParam : PeriodParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class QueryPersonTrackRecordParam : PeriodParam
{
    public string UserCode { get; set; }
    public int UnitID { get; set; }
}

public class QueryStaticsParam
{
    public int? UnitID { get; set; }
}

public class AlarmRealTimeParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class DeviceRealInfoParam : QueryDoorInfoParam
{
}

public class DoorStatusParam : PeriodParam
{
    public string Code { get; set; }
}

public class CodeParam
{
    public string Code { get; set; }
}

// Code：门禁编号，Name：人员
public class QueryRecodeParam : PeriodParam
{
    public string Code { get; set; }
    public string Name { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class QueryDoorInfoParam
{
    public string Name { get; set; }
    public int? UnitID { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class SaveDoorInfoParam : DoorInfoResult
{
}

public class QueryDoorUserParam
{
    public string Code { get; set; }
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class BandDoorDeviceParam
{
    public string DoorCode { get; set; }
    public List<string> DeviceCodes { get; set; }
}

public class SaveDoorUserParam
{
    public string DoorCode { get; set; }
    public List<int> UserIDs { get; set; }
}

public class QueryDoorTreeParam
{
    public string Name { get; set; }
}

// GroupBy：Area按区域，其余按单位
public class QueryDoorNumParam
{
    public string GroupBy { get; set; }
}

// ControlType：0常开 1关门 2开门 3常闭
public class DoorControlParam
{
    public string Code { get; set; }
    public int ControlType { get; set; }
    public string UserName { get; set; }
}
