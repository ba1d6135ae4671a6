using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class EquipmentData
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public DateTime Time { get; set; }
        public Dictionary<string, double?> Values { get; set; } = new Dictionary<string, double?>();
    }
    public class EquipmentHisData : EquipmentData { }
    public class RunLogHistory : EquipmentData { }
    public class EquipmentDataCompare
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public double? LargeValue { get; set; }
        public double? SmallValue { get; set; }
        public double? Difference { get; set; }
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
    public class DeviceCheckedModel { }
    public class AuthTotal { }
    public class NormInfo : Quota { }
    public class Quota : DeviceIndicatorConfig
    {
        public string TagName { get; set; }
    }
    public class OneSensorValue : SensorsDataModel { }
    public class OperationalAnalysis { }
    public class OperationMonitor { }
    public class OperatingCondition { }
    public class FaultRepairModel { }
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
    public class PumpLogModel { }
    public class DeviceRunLogs { }
}
