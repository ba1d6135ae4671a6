using static Panda.Monitor.Infrastructure.AlarmRules;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public async Task<List<AlarmSchemeModel>> GetDeviceAlarmScheme(List<AlarmSchemeSearch> search)
    {
        var rules = _db.Rules(search.Select(s => s.DeviceCode));
        return search.Select(s => new AlarmSchemeModel { DeviceType = s.DeviceType, DeviceCode = s.DeviceCode, SensorName = s.SensorName, Rules = rules.Where(r => r.Code == s.DeviceCode && r.R.SensorName == s.SensorName).Select(r => r.R).ToList() }).ToList();
    }

    // 按所传设备顺序：Value为当前最高报警等级（无报警为0），Name为其文字
    public async Task<List<ValueName>> GetAlarmRealLevelInfo(List<string> deviceCodes)
    {
        var levels = await _db.AlarmRecord.Where(a => a.EndTime == null && deviceCodes.Contains(a.DeviceCode)).GroupBy(a => a.DeviceCode).ToDictionaryAsync(g => g.Key, g => g.Max(a => a.Level));
        return deviceCodes.Select(c => levels.GetValueOrDefault(c)).Select(l => new ValueName { Value = l.ToString(), Name = LevelText(l) }).ToList();
    }

    private IQueryable<AlarmRecord> Search(AlarmRealTimeSearch s, bool current, string from = null, string to = null)
    {
        var codes = s.DeviceCodes ?? new List<string>();
        var named = _db.PandaDevice.Where(d => d.Name.Contains(s.QueryInfo) || d.Code.Contains(s.QueryInfo)).Select(d => d.Code);
        return _db.Alarms(s.UserID, s.UserAccess, current, Time(from), Time(to), s.DeviceTypes).Where(a => (codes.Count == 0 || codes.Contains(a.DeviceCode))
            && (s.Level == null || a.Level == s.Level) && (s.QueryInfo == null || named.Contains(a.DeviceCode) || a.Content.Contains(s.QueryInfo)));
    }

    private IQueryable<AlarmRecordModel> Models(IQueryable<AlarmRecord> query) => from a in query
        join d in _db.PandaDevice on a.DeviceCode equals d.Code
        orderby a.AlarmTime descending
        select new AlarmRecordModel { ID = a.ID, DeviceCode = a.DeviceCode, DeviceType = a.DeviceType, SensorName = a.SensorName, Level = a.Level, Type = a.Type, Content = a.Content, Value = a.Value,
            AlarmTime = a.AlarmTime, EndTime = a.EndTime, FeedBack = a.FeedBack, FeedBackUser = a.FeedBackUser, FeedBackTime = a.FeedBackTime, DeviceName = d.Name };

    private static PagedList<AlarmListModel> Counts(IQueryable<AlarmRecordModel> models, AlarmRealTimeSearch s) => models.AsEnumerable().GroupBy(m => (m.DeviceCode, m.DeviceName, m.SensorName))
        .Select(g => new AlarmListModel { DeviceCode = g.Key.DeviceCode, DeviceName = g.Key.DeviceName, SensorName = g.Key.SensorName, Count = g.Count() }).OrderByDescending(m => m.Count).ToPagedList(s.PageIndex, s.PageSize);

    public async Task<PagedList<AlarmRecordModel>> GetAlarmRealTime(AlarmRealTimeSearch search) => Models(Search(search, true)).ToPagedList(search.PageIndex, search.PageSize);

    public async Task<PagedList<AlarmRecordModel>> GetAlarmHistoryByPage(AlarmHistorySearch search) => Models(Search(search, false, search.StartTime, search.EndTime)).ToPagedList(search.PageIndex, search.PageSize);

    public async Task<PagedList<AlarmListModel>> GetAlarmListRealTime(AlarmRealTimeSearch search) => Counts(Models(Search(search, true)), search);

    public async Task<PagedList<AlarmListModel>> GetAlarmListHistory(AlarmHistorySearch search) => Counts(Models(Search(search, false, search.StartTime, search.EndTime)), search);

    public async Task<IEnumerable<string>> GetAlarmSensorNameTotal(AlarmSensorNameSearch search) =>
        await _db.Alarms(search.UserID, search.UserAccess, null, deviceTypes: search.DeviceTypes).Where(a => a.SensorName != null).Select(a => a.SensorName).Distinct().ToListAsync();

    public async Task<AlarmInfo> GetAlarmInfo(string deviceType, int id, bool IsRealData, bool IsParentChildMap)
    {
        var set = _db.Alarms(0, false, IsRealData);
        var alarm = await Models(set.Where(a => a.ID == id && a.DeviceType == deviceType)).FirstOrDefaultAsync();
        if (alarm == null || !IsParentChildMap) return new AlarmInfo { Alarm = alarm, Relations = new() };
        var parent = _db.PandaDevice.Where(d => d.Code == alarm.DeviceCode).Select(d => d.ParentCode);
        var kin = _db.PandaDevice.Where(d => parent.Contains(d.Code) || d.ParentCode == alarm.DeviceCode).Select(d => d.Code);
        return new AlarmInfo { Alarm = alarm, Relations = await Models(set.Where(a => kin.Contains(a.DeviceCode))).ToListAsync() };
    }

    // 受报警策略监测的指标，限值取等级最低的规则
    public async Task<List<AlarmMonitoringModel>> GetDeviceAlarmMonitoring(string deviceType, string deviceCode)
    {
        var rules = _db.Rules(new[] { deviceCode }).Where(r => r.S.DeviceType == deviceType).OrderBy(r => r.R.Level).Select(r => r.R).ToList();
        var open = await _db.AlarmRecord.Where(a => a.DeviceCode == deviceCode && a.EndTime == null).Select(a => a.SensorName).ToListAsync();
        return (from s in await _db.DeviceSensor.AsNoTracking().Where(s => s.DeviceCode == deviceCode).ToListAsync()
                let r = rules.Find(x => x.SensorName == s.Name)
                where r != null
                select new AlarmMonitoringModel { ID = s.ID, DeviceCode = s.DeviceCode, Name = s.Name, Unit = s.Unit, TagName = s.TagName, Value = s.Value, Time = s.Time, UpperLimit = r.UpperLimit, LowerLimit = r.LowerLimit, IsAlarm = open.Contains(s.Name) }).ToList();
    }
}
