/*
 * Configuration entities for monitoring: which sensors are shown per device type, theme and user,
 * business settings, SCADA sensor types, indicator limits, point addresses and followed stations.
 * IndicatorResult groups indicators by device type. Point address entries gain a unit and then a
 * device code through inheritance.
 */
namespace Panda.Monitor.ApplicationCore;

public class DeviceMonitorConfig
{
    public int ID { get; set; }
    public string DeviceType { get; set; }
    public string Theme { get; set; }
    public string User { get; set; }
    public string SensorName { get; set; }
    public int SortIndex { get; set; }
    /// <summary>
    /// A new config is shown unless IsShow is set to false.
    /// </summary>
    public bool IsShow { get; set; } = true;
}

public class BussinessConf
{
    public int ID { get; set; }
    public string Product { get; set; }
    public string Name { get; set; }
    public string Value { get; set; }
}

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
    /// <summary>
    /// Both limits are nullable, so either bound can be absent.
    /// </summary>
    public double? MaxValue { get; set; }
    public bool IsControl { get; set; }
    public int SortIndex { get; set; }
}

public class IndicatorResult
{
    public string DeviceType { get; set; }
    public List<DeviceIndicatorConfig> Sensors { get; set; }
}

public class PointAddressEntry
{
    public int ID { get; set; }
    /// <summary>
    /// Ties the entry to a version, matching the versionId filter of the point address service.
    /// </summary>
    public int VersionID { get; set; }
    public string DeviceType { get; set; }
    public string SensorName { get; set; }
    public string TagName { get; set; }
    public string Address { get; set; }
    public string DataType { get; set; }
}

public class PointAddressEntryModel : PointAddressEntry
{
    public string Unit { get; set; }
}

public class PointAddressModel : PointAddressEntryModel
{
    public string DeviceCode { get; set; }
}

public class StationAttention
{
    public int ID { get; set; }
    public int UserID { get; set; }
    public string DeviceCode { get; set; }
}
