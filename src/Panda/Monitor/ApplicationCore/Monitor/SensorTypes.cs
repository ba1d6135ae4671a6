namespace Panda.Monitor.ApplicationCore;

public class ScadaSensorType
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class DeviceIndicatorConfig
{
    public int ID { get; set; }
    public string DeviceType { get; set; }
    public string Name { get; set; }
    public string Unit { get; set; }
    public string Type { get; set; }
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public bool IsControl { get; set; }
    public int SortIndex { get; set; }
}

public class IndicatorResult
{
    public string DeviceType { get; set; }
    public List<DeviceIndicatorConfig> Sensors { get; set; }
}
