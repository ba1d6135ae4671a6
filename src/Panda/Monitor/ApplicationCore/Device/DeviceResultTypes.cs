/*
 * Result and view models returned by the device services: readings keyed by sensor name, value
 * comparisons, statistics, device type trees, status counts, predictions and fault and repair
 * summaries. Several classes add no members and only rename a base type, so each service method
 * has its own result type. A few members are computed on every read rather than stored.
 */
namespace Panda.Monitor.ApplicationCore;

public class EquipmentData
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public DateTime Time { get; set; }
    /// <summary>
    /// Holds one device's readings at one time, keyed by sensor name. A null value means that
    /// sensor has no reading. The dictionary starts empty rather than null.
    /// </summary>
    public Dictionary<string, double?> Values { get; set; } = new();
}
public class EquipmentHisData : EquipmentData { }
public class RunLogHistory : EquipmentData { }
public class EquipmentDataCompare
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public double? LargeValue { get; set; }
    public double? SmallValue { get; set; }
    /// <summary>
    /// Computed on every read. Lifted arithmetic makes the result null if either side is null: 10.5
    /// and 4 give 6.5, while 10.5 and null give null.
    /// </summary>
    public double? Difference => LargeValue - SmallValue;
}
public class IndexStatSum
{
    public double? Total { get; set; }
    public List<NameData> List { get; set; }
}
public class NameData
{
    public string Name { get; set; }
    public string Time { get; set; }
    public double? Value { get; set; }
}
public class DeviceType : IotDeviceTypeConfig
{
    public int? Count { get; set; }
    /// <summary>
    /// Children nests the same type, so device types can form a tree of any depth. Count is
    /// nullable, so it can be left unset.
    /// </summary>
    public List<DeviceType> Children { get; set; }
}
public class DeviceTotal
{
    public string DeviceType { get; set; }
    public int Total { get; set; }
    public int OnLine { get; set; }
    public int OffLine { get; set; }
    public int Alarm { get; set; }
    public int Normal { get; set; }
    public int Over { get; set; }
    public int Under { get; set; }
    public List<DeviceTotal> Types { get; set; }
}
public class DeviceCheckedModel : DeviceControlInfo { }
public class AuthTotal
{
    public int Total { get; set; }
    public Dictionary<string, int> Types { get; set; }
}
public class NormInfo : Quota { }
public class Quota : DeviceIndicatorConfig
{
    public string TagName { get; set; }
}
public class OneSensorValue : SensorsDataModel { }
public class DeviceMonitorData : SensorHistory
{
    public string DeviceName { get; set; }
}
public class PredictDataResult
{
    public string DeviceCode { get; set; }
    public string SensorName { get; set; }
    public double? MeanError { get; set; }
    public List<PredictDto> List { get; set; }
}
public class OperationalAnalysis
{
    public double ThisSupply { get; set; }
    public double ThisEnergy { get; set; }
    /// <summary>
    /// Energy per unit of supply, rounded to three decimals. It returns 0 when supply is zero or
    /// negative, so no division by zero happens. Example: energy 125 and supply 40 give 3.125.
    /// </summary>
    public double ThisUnit => ThisSupply > 0 ? Math.Round(ThisEnergy / ThisSupply, 3) : 0;
    public double LastSupply { get; set; }
    public double LastEnergy { get; set; }
    /// <summary>
    /// Applies the same rule as ThisUnit to LastEnergy and LastSupply.
    /// </summary>
    public double LastUnit => LastSupply > 0 ? Math.Round(LastEnergy / LastSupply, 3) : 0;
}
public class OperationMonitor
{
    public string Type { get; set; }
    public List<SensorState> Sensors { get; set; }
}
public class SensorState : DeviceSensor
{
    public string State { get; set; }
}
public class OperatingCondition
{
    public string SensorName { get; set; }
    public double RunHours { get; set; }
    public int StartCount { get; set; }
    public int AlarmCount { get; set; }
}
public class FaultRepairModel
{
    public List<AlarmRecord> Alarms { get; set; }
    public List<DeviceLifeCycle> Repairs { get; set; }
    public List<DeviceLifeCycle> Maintains { get; set; }
    /// <summary>
    /// These counts read the list sizes on every access, so Alarms, Repairs and Maintains must be
    /// set before the counts are read.
    /// </summary>
    public int AlarmCount => Alarms.Count;
    public int RepairCount => Repairs.Count;
    public int MaintainCount => Maintains.Count;
}
public class PumpLogModel : SensorHistory
{
    public DateTime? StopTime { get; set; }
    public double RunMinutes { get; set; }
}
public class DeviceRunLogs : SensorHistory
{
    public double? LastValue { get; set; }
}
