using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceTreeModel { }
    public class NDevice { }
    public class EquipmentData { }
    public class EquipmentHisData { }
    public class RunLogHistory { }
    public class VideoInfoVM { }
    public class DeviceSensorDataAnalysis { }
    public class EquipmentDataCompare { }
    public class IndexStatSum { }
    public class NameData { }
    public class DeviceType : IotDeviceTypeConfig
    {
        public int? Count { get; set; }
        public System.Collections.Generic.List<DeviceType> Children { get; set; }
    }
    public class DeviceTotal { }
    public class DeviceOnLineStat { }
    public class DeviceInfo { }
    public class DeviceSensorData { }
    public class DeviceState { }
    public class DeviceListModel { }
    public class DeviceCheckedModel : DeviceControlInfo { }
    public class AuthTotal
    {
        public int Total { get; set; }
        public Dictionary<string, int> Types { get; set; }
    }
    public class DeviceInfoModel { }
    public class NormInfo : Quota { }
    public class Quota : DeviceIndicatorConfig
    {
        public string TagName { get; set; }
    }
    public class DeviceSensorValue { }
    public class OneSensorValue { }
    public class OperationalAnalysis
    {
        public double ThisSupply { get; set; }
        public double ThisEnergy { get; set; }
        public double ThisUnit => ThisSupply > 0 ? Math.Round(ThisEnergy / ThisSupply, 3) : 0;
        public double LastSupply { get; set; }
        public double LastEnergy { get; set; }
        public double LastUnit => LastSupply > 0 ? Math.Round(LastEnergy / LastSupply, 3) : 0;
    }
    public class SensorValueModel { }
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
        public int AlarmCount => Alarms.Count;
        public int RepairCount => Repairs.Count;
        public int MaintainCount => Maintains.Count;
    }
    public class DeviceMonitorData { }
    public class PredictDataResult { }
    public class PumpLogModel : SensorHistory
    {
        public DateTime? StopTime { get; set; }
        public double RunMinutes { get; set; }
    }
    public class DeviceRunLogs : SensorHistory
    {
        public double? LastValue { get; set; }
    }
}
