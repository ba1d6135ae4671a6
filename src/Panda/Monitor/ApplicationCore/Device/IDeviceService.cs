using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Panda.Common;

namespace Panda.Monitor.ApplicationCore
{
    public interface IDeviceService
    {
        Task<PagedList<DeviceTreeModel>> DeviceTree(Q_DeviceTree query);
        Task<PagedList<NDevice>> DeviceRealInfo(Q_DeviceRealInfo query);
        Task<List<SensorsDataModel>> SensorsDataForStation(Q_SensorsData query);
        Task<PagedList<EquipmentData>> EquipmentDataReport(Q_DeviceReport query);
        Task<PagedList<EquipmentData>> EquipmentDataReportByBack(Q_DeviceReport query);
        Task<PagedList<EquipmentData>> EquipmentDataReports(Q_DeviceReports querys);
        Task<PagedList<EquipmentHisData>> EquipmentDataHisReport(Q_DeviceHisReport querys);
        Task<PagedList<EquipmentData>> EquipmentDataReportV2(Q_DeviceReport query);
        Task<PagedList<RunLogHistory>> GetRunLogHistory(QueryRunLog query);
        Task<string> ExportDeviceHistoryInfo(ExportRunLog exportRunLog);
        Task<IEnumerable<IotDeviceTypeConfig>> GetDeviceTypeList(int userId, bool userAccess);
        Task<List<VideoInfoVM>> GetDeviceVideoList(string deviceType, string queryInfo, int userID, int pageIndex, int pageSize, int level);
        Task<List<DeviceSensorDataAnalysis>> GetDeviceSensorStatus(string deviceType, string deviceCode, string sensorName, string dateFrom, string dateTo, string direction, int userID, bool userAccess, int? startStatus);
        Task<List<EquipmentDataCompare>> GetSensorDataCompare(string deviceType, string sensorName, string supplyType, string dateType, string largeTime, string smallTime, string queryInfo, string orderField, string direction, int userID, bool userAccess);
        Task<IndexStatSum> GetIndexStat(string BussinessIndicator, string dType, string deviceCodes, string computeType, string startTime, string endTime, string dateType, string staticType, int userID, bool userAccess);
        Task<List<NameData>> GetRunHourDataReport(string accountName, string code, string name, string type);
        Task<DeviceTotal> DevicesStatisAnalysis(DeviceStatisSearch search);
        Task<DeviceOnLineStat> GetDeviceOnLineStat(string deviceTypes, int userID, bool userAccess);
        Task<PagedList<DeviceInfo>> GetDeviceRealInfo(DeviceRealInfoSearch search);
        Task<PagedList<DeviceSensorData>> RealDataBySensorType(Q_RealDataBySensor query);
        Task<DeviceTotal> RealStatAnalyBySensorType(Q_RealDataBySensor query);
        Task<List<ValueName>> GetAlarmRealLevelInfo(List<string> deviceCodes);
        Task<PagedList<DeviceState>> GetDeviceStateReport(Q_DeviceState query);
        Task<Stream> ExportDeviceStateReport(string deviceType, int userID, bool userAccess, string queryInfo, string fields, string onlineState, int pageIndex, int pageSize, string sortFieldsAndDirection, bool isAll, string belongArea, string belongWater);
        Task<PagedList<DeviceListModel>> GetEquipmentInfo(EquipmentInfoSearch search);
        Task<PagedList<DeviceCheckedModel>> GetDeviceCheckedList(DeviceCheckedSearch search);
        Task SaveControlRole(ControlRole control);
        Task<AuthTotal> GetDeviceAuthTotal(bool IsUser, int UserId);
        Task<DeviceInfoModel> GetDeviceInfo(string deviceCode, string deviceType);
        Task<List<string>> GetDevicePicture(string deviceCode, string deviceType);
        Task<PagedList<EquipmentData>> GetEquipmentDataReport(EquipmentReportSearch search);
        Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme(List<AlarmSchemeSearch> search);
        Task<List<SensorsDataModel>> GetSensorsDataForStation(SensorsStationSearch search);
        Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search);
        Task<PagedList<AlarmListModel>> GetAlarmListRealTime(AlarmRealTimeSearch search);
        Task<IEnumerable<string>> GetAlarmSensorNameTotal(AlarmSensorNameSearch search);
        Task<AlarmInfo> GetAlarmInfo(string deviceType, int id, bool IsRealData, bool IsParentChildMap);
        Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage(AlarmHistorySearch search);
        Task<PagedList<AlarmListModel>> GetAlarmListHistory(AlarmHistorySearch search);
        Task SetUserMenuList(UserMenuModel model);
        Task<UserMenuModel> GetUserMenuList(int userId);
        Task<List<NoticeModel>> GetNoticeList();
        Task<NoticeInfo> GetNoticeInfo(int id, int userId);
        Task<PagedList<PumpLogModel>> GetPumpLogList(PumpLogSearch search);
        Task<List<NormInfo>> GetQutaList(string accountName, int addrSchemeID, bool flag, bool isCommonTag);
        Task SetDeviceAttention(int userId, string deviceCode);
        Task<IEnumerable<DeviceSensorValue>> GetAllSensorRealTime(string deviceType, string deviceCode);
        Task<IEnumerable<OneSensorValue>> GetDeviceHisData(DeviceHisSearch search);
        Task<OperationalAnalysis> GetDeviceOperationalAnalysis(string deviceType, string deviceCode);
        Task<List<SensorValueModel>> GetDeivceAllSensorValue(string deviceCode);
        Task<List<OperationMonitor>> GetDeviceOperationMonitor(string deviceCode, string deviceType, int versionId);
        Task<List<OperatingCondition>> GetDeviceOperatingCondition(string deviceCode, string deviceType);
        Task<FaultRepairModel> GetFaultRepairMaintenance(string deviceCode, DateTime? startDate, DateTime? endDate);
        Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring(string deviceType, string deviceCode);
        Task<List<DeviceLifeCycle>> GetDeviceLifeCycleList(string deviceCode);
        Task<PagedList<ErrorCorrectionRecord>> GetErrorCorrectionRecords(string code, string operaType, string indicatorName, string startTime, string endTime, int pageIndex, int pageSize);
        Task<JSONResult.Status> UpdateStationAttribute(StationAttribute data);
        Task<string> UpdateHisRecord(HisRecord data);
        Task<JSONResult.Status> UpdateStatByIot(DateTime startTime, DateTime endTime, string deviceType, string deviceCode, string userID);
        Task<JSONResult.Status> CorrectStatRecord(CorrectStatModel model);
        Task<PagedList<RemoteOperationLog>> GetRemoteOperationLog(OperationLogSearch search);
        Task<List<DeviceRunLog>> GetTriggerIndicator(string deviceType);
        Task<PagedList<DeviceRunLogs>> GetTiggerLog(DeviceRunLogSearch search);
        Task<PagedList<DeviceMonitorData>> GetDevicesCleanHisotryDatas(DeviceMonitorSerach serach);
        Task<List<SensorsCleanDataModel>> GetSensorsCleanDataForStation(SensorsStationCleanSearch search);
        Task<PredictDataResult> GetDevicePredictData(PredictSearch search);
    }
}
