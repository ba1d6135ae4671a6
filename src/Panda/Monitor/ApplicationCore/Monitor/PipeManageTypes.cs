namespace Panda.Monitor.ApplicationCore;

public class Q_Pressure
{
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class RealPressureParam
{
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
}

public class PressureStaticResult
{
    public string Band { get; set; }
    public int Count { get; set; }
}

public class Q_PressureStatic
{
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public int UserID { get; set; }
    public bool UserAccess { get; set; }
    public int PageIndex { get; set; } = 1;
    public int PageSize { get; set; } = 20;
}

public class PressureStaticM
{
    public string Area { get; set; }
    public int Count { get; set; }
    public string Text { get; set; }
}
