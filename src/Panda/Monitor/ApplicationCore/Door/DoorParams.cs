namespace Panda.Monitor.ApplicationCore;

public class QueryPersonTrackParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class QueryPersonTrackRecordParam
{
}

public class QueryStaticsParam
{
}

public class AlarmRealTimeParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class DeviceRealInfoParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class DoorStatusParam
{
}

public class CodeParam
{
    public string Code { get; set; }
}

public class QueryRecodeParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class QueryDoorInfoParam
{
    public int PageIndex { get; set; }
    public int PageSize { get; set; }
}

public class SaveDoorInfoParam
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
}

public class SaveDoorUserParam
{
}

public class QueryDoorTreeParam
{
}

public class QueryDoorNumParam
{
}

public class DoorControlParam
{
}
