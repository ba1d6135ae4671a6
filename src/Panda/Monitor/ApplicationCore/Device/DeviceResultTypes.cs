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
        public int Total { get; set; }
        public int Normal { get; set; }
        public int Over { get; set; }
        public int Under { get; set; }
        public int Offline { get; set; }
    }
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
    public class OneSensorValue : SensorsDataModel { }
    public class OperationalAnalysis { }
    public class SensorValueModel { }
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
