/*
 * Search and result models for sensor history across devices. A search names, for each account and
 * device, the sensors to read, and gives the date range as strings. The derived search adds hour
 * windows, outlier, box plot and display options, algorithm settings and a size limit. Each result
 * carries one sensor's history and an optional box plot array.
 */
namespace Panda.Monitor.ApplicationCore;

public class AcrossTableSensor
{
    public string accountName { get; set; }
    public string deviceCode { get; set; }
    /// <summary>
    /// A single entry can request several sensors of one device.
    /// </summary>
    public List<string> sensorNames { get; set; }
}

public class SensorsStationCleanSearch
{
    public List<AcrossTableSensor> acrossTables { get; set; }
    public string dateFrom { get; set; }
    public string dateTo { get; set; }
}

public class SensorsStationSearch : SensorsStationCleanSearch
{
    public int? HourPartFrom { get; set; }
    public int? HourPartTo { get; set; }
    public bool ignoreOutliers { get; set; }
    public bool isBoxPlots { get; set; }
    public bool isDilute { get; set; }
    public string unit { get; set; }
    public int zoom { get; set; }
    public string algorithmName { get; set; }
    public string algorithmType { get; set; }
    public string algorithmValue { get; set; }
    public string dataBaseName { get; set; }
    public bool isInterpolation { get; set; }
    public bool isFill { get; set; }
    public int limitSize { get; set; }
}

public class IotSensorsStationSearch : SensorsStationSearch { }

public class SensorsDataModel
{
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    public string Unit { get; set; }
    public List<SensorHistory> Data { get; set; }
    public double[] BoxPlot { get; set; }
}

public class SensorsCleanDataModel : SensorsDataModel { }
