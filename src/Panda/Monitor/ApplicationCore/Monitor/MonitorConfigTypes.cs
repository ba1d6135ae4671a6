namespace Panda.Monitor.ApplicationCore;

public class DeviceMonitorConfig
{
    public int ID { get; set; }
    public string DeviceType { get; set; }
    public string Theme { get; set; }
    public string User { get; set; }
    public string SensorName { get; set; }
    public int SortIndex { get; set; }
    public bool IsShow { get; set; } = true;
}

public class BussinessConf
{
    public int ID { get; set; }
    public string Product { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}
