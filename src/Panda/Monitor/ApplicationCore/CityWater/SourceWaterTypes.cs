/*
 * Shapes for source-water reporting: regulation-scheme summaries with per-target values, scheme
 * periods carrying raw history kept out of JSON, a device with its sensors, real-time flow against
 * day and month plans, a save request, and yearly permits with a derived usage rate.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Panda.Monitor.ApplicationCore;

public class DeviceRegulationSchemeSum
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string Scheme { get; set; }
    public double Hours { get; set; }
    public Dictionary<string, double?> Targets { get; set; }
}

public class DeviceRuglationSchemeList : DeviceRegulationSchemeSum
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    /// <summary>
    /// Excluded from System.Text.Json output. It starts as an empty list, so code can add to it
    /// without a null check.
    /// </summary>
    [JsonIgnore]
    public List<SensorHistory> Values { get; set; } = new();
}

public class SourceDeviceInfoModel
{
    public PandaDevice Device { get; set; }
    public List<DeviceSensor> Sensors { get; set; }
}

public class FlowRealTimeParam
{
    public string DeviceCode { get; set; }
    /// <summary>
    /// Default instantaneous and cumulative flow sensor names, used unless the caller sends others.
    /// </summary>
    public string FlowName { get; set; } = "瞬时流量";
    public string TotalName { get; set; } = "累计流量";
}

public class FlowRealTimeResult
{
    public double Flow { get; set; }
    public double DayVolume { get; set; }
    public double DayPlan { get; set; }
    public double MonthVolume { get; set; }
    public double MonthPlan { get; set; }
    /// <summary>
    /// A zero plan gives 0 instead of a division result. For example, DayVolume 80 with DayPlan 100
    /// gives 0.8.
    /// </summary>
    public double DayRate => DayPlan == 0 ? 0 : DayVolume / DayPlan;
    public double MonthRate => MonthPlan == 0 ? 0 : MonthVolume / MonthPlan;
}

// Type: dayPlan, monthPlan, correct
public class SaveFlowRealTimeParam
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public string Type { get; set; }
    public DateTime Time { get; set; } = DateTime.Now;
    public double Value { get; set; }
}

public class SourcePermit
{
    public int ID { get; set; }
    public string Name { get; set; }
    public string WaterWorksCode { get; set; }
    public string WaterSourceCode { get; set; }
    public int Year { get; set; }
    public double Volume { get; set; }
    /// <summary>
    /// Not a column, so Rate reads 0 until code sets Used, and also reads 0 whenever Volume is 0.
    /// </summary>
    [NotMapped]
    public double Used { get; set; }
    public double Rate => Volume == 0 ? 0 : Used / Volume;
}
