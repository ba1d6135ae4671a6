using System;
using System.Collections.Generic;

namespace Panda.Monitor.ApplicationCore
{
    public class DeviceTreeModel { }
    public class NDevice { }
    public class EquipmentData
    {
        public string DeviceCode { get; set; }
        public string DeviceName { get; set; }
        public DateTime Time { get; set; }
        public Dictionary<string, double?> Values { get; set; } = new Dictionary<string, double?>();
    }
    public class EquipmentHisData : EquipmentData { }
    public class RunLogHistory : EquipmentData { }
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
    public class DeviceCheckedModel { }
    public class AuthTotal { }
    public class DeviceInfoModel { }
    public class NormInfo : Quota { }
    public class Quota : DeviceIndicatorConfig
    {
        public string TagName { get; set; }
    }
    public class DeviceSensorValue { }
    public class OneSensorValue { }
    public class OperationalAnalysis { }
    public class SensorValueModel { }
    public class OperationMonitor { }
    public class OperatingCondition { }
    public class FaultRepairModel { }
    public class DeviceMonitorData { }
    public class PredictDataResult { }
    public class PumpLogModel { }
    public class DeviceRunLogs { }
}
