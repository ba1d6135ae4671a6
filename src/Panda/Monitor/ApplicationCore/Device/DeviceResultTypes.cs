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
    public class DeviceType { }
    public class DeviceTotal
    {
        public int Total { get; set; }
        public int OnLine { get; set; }
        public int OffLine { get; set; }
        public int Alarm { get; set; }
    }
    public class DeviceOnLineStat { }
    public class DeviceInfo { }
    public class DeviceSensorData { }
    public class DeviceState { }
    public class DeviceListModel { }
    public class DeviceCheckedModel { }
    public class AuthTotal { }
    public class DeviceInfoModel { }
    public class NormInfo { }
    public class Quota { }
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
