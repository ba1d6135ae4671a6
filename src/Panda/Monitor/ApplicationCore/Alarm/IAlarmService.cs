/*
 * Declares the alarm operations in four groups: scheme and rule maintenance, lookups of rules and
 * sensor pass rates, listener and job control, and real-time lists, feedback and statistics. Every
 * statistics method takes a device type, a date range, a user ID and userAccess, with dates passed
 * as strings. GetSensorPassRate is the only method that takes DateTime values.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IAlarmService
{
    Task<int> InsertAlarmSchemeName(AlarmSchem schem);
    Task SaveAlarmInfoDetail(AlarmInfoDetail detail);
    Task<string> UpdateAlarmInfoDetail(AlarmInfoDetail detail);
    Task DeleteAlarmScheme(int id);
    Task StopAlarmScheme(int id);
    Task StartAlarmScheme(int id);
    /// <summary>
    /// All five filters are strings, so devicecodes and groupNames arrive as single strings rather
    /// than lists.
    /// </summary>
    Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes, string groupNames);

    Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule(string deviceCode, string indexName);
    Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType);
    /// <summary>
    /// Device codes and sensor IDs arrive as single strings, not lists.
    /// </summary>
    Task<double> GetSensorPassRate(string deviceCodes, string sensorIds, DateTime dateFrom, DateTime dateTo);

    Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail(int id);
    Task<List<string>> GetTagNameList(IndecatorM model);

    Task<List<AlarmEvent>> GetAlarmEventTypeList();
    Task<bool> AlertCacheUsers();
    Task AutoTurnToRepairOrder();

    Task<bool> IsIOTAlarm();
    Task<bool> IsJobStart();
    Task RegAlarmListener();
    Task DeleteAlarmListener();
    Task EndAlarm();
    Task<bool> StartIOTAlarm();
    /// <summary>
    /// Returns a JSONResult.Status rather than a bool, so callers read statusCode and errMsg.
    /// </summary>
    Task<JSONResult.Status> StopDBJob();
    Task StopIOTAlarm();
    Task DisableTrigger();

    Task<List<AlarmRecord>> GetAlarmRealTime(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess);
    /// <summary>
    /// The paged variant takes the arguments of GetAlarmRealTime and adds focus, marks, name and
    /// feedback filters, plus a sort given as sortFields and direction strings.
    /// </summary>
    Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3(string deviceType, string level, string type, int userID, string dateFrom, string dateTo, string code, bool userAccess, bool isFocus, int pageIndex, int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack);
    Task AddAlarmFeedBack(int alertID, string userName, string words, bool IsTransWorkOrder);

    Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<AlarmYoY> GetAlarmCompare(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess);
    Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<Evaluation> GetCapabilityEvaluation(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
    Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve(string deviceType, string dateFrom, string dateTo, string dateType, int userID, bool userAccess);
    Task<AlarmStatics> GetAlarmTypeStatics(string deviceType, string dateFrom, string dateTo, int userID, bool userAccess);
}
