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
    public class EquipmentDataCompare { }
    public class IndexStatSum { }
    public class NameData { }
    public class DeviceType : IotDeviceTypeConfig
    {
        public int? Count { get; set; }
        public System.Collections.Generic.List<DeviceType> Children { get; set; }
    }
    public class DeviceTotal
    {
        public string DeviceType { get; set; }
        public int Total { get; set; }
        public int OnLine { get; set; }
        public int OffLine { get; set; }
        public int Alarm { get; set; }
        public List<DeviceTotal> Types { get; set; }
    }
    public class DeviceCheckedModel { }
    public class AuthTotal { }
    public class NormInfo : Quota { }
    public class Quota : DeviceIndicatorConfig
    {
        public string TagName { get; set; }
    }
    public class OneSensorValue { }
    public class OperationalAnalysis { }
    public class OperationMonitor { }
    public class OperatingCondition { }
    public class FaultRepairModel { }
    public class DeviceMonitorData { }
    public class PredictDataResult { }
    public class PumpLogModel { }
    public class DeviceRunLogs { }
}
