/*
 * Answers device alarm queries: rules per sensor, current levels, paged alarm lists and counts,
 * one alarm with the alarms of related devices, and per-sensor limits with alarm flags. Search
 * builds the filtered alarm query, and Models joins it to device names, newest first. The
 * real-time and history endpoints share these two paths and differ only in the search object's
 * type.
 */
using static Panda.Monitor.Infrastructure.AlarmRules;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public async Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme(List<AlarmSchemeSearch> search)
    {
        // Rules for all requested devices are fetched in one call, then matched to each entry by
        // device and sensor.
        var rules = _db.Rules(search.Select(s => s.DeviceCode).ToArray());
        return search.Select(s => s.As<AlarmSchemeModel>().With(m => m.Rules = rules.Where(r => r.Code == s.DeviceCode && r.R.SensorName == s.SensorName).Select(r => r.R).ToList())).ToList();
    }

    public Task<List<ValueName>> GetAlarmRealLevelInfo(List<string> deviceCodes)
    {
        var levels = _db.OpenLevels(deviceCodes);
        // Results follow the order of deviceCodes, duplicates included. A code missing from the
        // lookup gets the level type's default.
        return Task.FromResult(deviceCodes.Select(c => levels.GetValueOrDefault(c)).Select(l => new ValueName { Value = l.ToString(), Name = LevelText(l) }).ToList());
    }

    // AlarmHistorySearch: ended alarms in its period; otherwise open ones
    private List<AlarmRecordModel> Search(AlarmRealTimeSearch s)
    {
        var h = s as AlarmHistorySearch;
        var codes = s.DeviceCodes ?? [];
        // This stays a query, so it is composed into the alarm query below instead of running on
        // its own.
        var named = _db.PandaDevice.Where(d => d.Name.Contains(s.QueryInfo) || d.Code.Contains(s.QueryInfo)).Select(d => d.Code);
        // An empty code list, a null Level or a null QueryInfo each switch off their filter.
        // QueryInfo matches a device name or code, or the alarm content.
        return Models(_db.Alarms(s.UserID, s.UserAccess, h == null, Time(h?.StartTime), Time(h?.EndTime), s.DeviceTypes).Where(a => (codes.Count == 0 || codes.Contains(a.DeviceCode))
            && (s.Level == null || a.Level == s.Level) && (s.QueryInfo == null || named.Contains(a.DeviceCode) || a.Content.Contains(s.QueryInfo))));
    }

    private List<AlarmRecordModel> Models(IQueryable<AlarmRecord> query) => (from a in query
        join d in _db.PandaDevice on a.DeviceCode equals d.Code
        orderby a.AlarmTime descending
        select new { a, d.Name }).AsEnumerable().Select(x => x.a.As<AlarmRecordModel>().With(m => m.DeviceName = x.Name)).ToList();

    public async Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search) => Search(search).ToPagedList(search.PageIndex, search.PageSize);

    public Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage(AlarmHistorySearch search) => GetAlarmRealTime(search);

    /// <summary>
    /// Counts are made per device and sensor over the whole search before paging, most frequent
    /// first.
    /// </summary>
    public async Task<PagedList<AlarmListModel>> GetAlarmListRealTime(AlarmRealTimeSearch search) => Search(search).GroupBy(m => (m.DeviceCode, m.DeviceName, m.SensorName))
        .Select(g => new AlarmListModel { DeviceCode = g.Key.DeviceCode, DeviceName = g.Key.DeviceName, SensorName = g.Key.SensorName, Count = g.Count() }).OrderByDescending(m => m.Count).ToPagedList(search.PageIndex, search.PageSize);

    public Task<PagedList<AlarmListModel>> GetAlarmListHistory(AlarmHistorySearch search) => GetAlarmListRealTime(search);

    public async Task<IEnumerable<string>> GetAlarmSensorNameTotal(AlarmSensorNameSearch search) =>
        await _db.Alarms(search.UserID, search.UserAccess, null, deviceTypes: search.DeviceTypes).Where(a => a.SensorName != null).Select(a => a.SensorName).Distinct().ToListAsync();

    public async Task<AlarmInfo> GetAlarmInfo(string deviceType, int id, bool IsRealData, bool IsParentChildMap)
    {
        // Looks up with user 0 and userAccess false, and IsRealData chooses open or ended alarms
        // the same way Search does.
        var set = _db.Alarms(0, false, IsRealData);
        var alarm = Models(set.Where(a => a.ID == id && a.DeviceType == deviceType)).FirstOrDefault();
        if (alarm == null || !IsParentChildMap) return new AlarmInfo { Alarm = alarm, Relations = [] };
        var parent = _db.PandaDevice.Where(d => d.Code == alarm.DeviceCode).Select(d => d.ParentCode);
        // Related devices are the alarm device's parent and its direct children.
        var kin = _db.PandaDevice.Where(d => parent.Contains(d.Code) || d.ParentCode == alarm.DeviceCode).Select(d => d.Code);
        return new AlarmInfo { Alarm = alarm, Relations = Models(set.Where(a => kin.Contains(a.DeviceCode))) };
    }

    // 限值取等级最低的规则
    public async Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring(string deviceType, string deviceCode)
    {
        var rules = _db.Rules([deviceCode]).Where(r => r.S.DeviceType == deviceType).OrderBy(r => r.R.Level).Select(r => r.R).ToList();
        var open = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && a.EndTime == null).Select(a => a.SensorName).ToListAsync();
        return (from s in Sensors(deviceCode)
                let r = rules.Find(x => x.SensorName == s.Name)
                where r != null
                select s.As<AlarmMonitoringModel>().With(m => (m.UpperLimit, m.LowerLimit, m.IsAlarm) = (r.UpperLimit, r.LowerLimit, open.Contains(s.Name)))).ToList();
    }
}
