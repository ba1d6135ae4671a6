/*
 * Maintains alarm schemes and their rules, records feedback, creates repair orders, and switches
 * evaluation between AlarmJob's static flags and an external IoT platform. Rule lookups reuse
 * Started and Rules from AlarmRules. Every platform call goes through Iot, which builds the URL
 * from configuration and returns the response read as JSON.
 */
using System.Net.Http;
using System.Net.Http.Json;

namespace Panda.Monitor.Infrastructure;

public partial class AlarmService
{
    public async Task<int> InsertAlarmSchemeName(AlarmSchem schem)
    {
        // Save sets the ID of a new scheme, which is why it is read afterwards.
        await _db.Save(schem);
        return schem.ID;
    }

    public Task SaveAlarmInfoDetail(AlarmInfoDetail detail) => _db.Save(detail);

    public async Task<string> UpdateAlarmInfoDetail(AlarmInfoDetail detail)
    {
        // The existence check stops Save from inserting an unknown detail as a new row.
        if (!await _db.AlarmInfoDetail.AnyAsync(d => d.ID == detail.ID)) return "报警策略明细不存在";
        await _db.Save(detail);
        return "修改成功";
    }

    /// <summary>
    /// The scheme's details are removed together with the scheme itself.
    /// </summary>
    public Task DeleteAlarmScheme(int id) => _db.RemoveWhere(_db.AlarmInfoDetail.Where(d => d.SchemeID == id), _db.AlarmSchem.Where(s => s.ID == id));

    public Task StopAlarmScheme(int id) => State(id, false);

    public Task StartAlarmScheme(int id) => State(id, true);

    /// <summary>
    /// The update runs directly in the database without loading the entity, and the next Started
    /// call sees it.
    /// </summary>
    private Task State(int id, bool on) => _db.AlarmSchem.Where(s => s.ID == id).ExecuteUpdateAsync(s => s.SetProperty(x => x.State, on));

    public async Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes, string groupNames)
    {
        List<string> codes = HistoryData.Split(devicecodes), groups = HistoryData.Split(groupNames);
        var details = await _db.AlarmInfoDetail.ToListAsync();
        // Device codes and group names are stored as delimited text, so they are matched in
        // memory. A scheme passes if it shares at least one code or group.
        return (await _db.AlarmSchem.Where(s => (deviceType == null || s.DeviceType == deviceType) && (alarmType == null || s.AlarmType == alarmType) && (name == null || s.Name.Contains(name))).ToListAsync())
            .Where(s => (codes.Count == 0 || HistoryData.Split(s.DeviceCodes).Intersect(codes).Any()) && (groups.Count == 0 || HistoryData.Split(s.GroupNames).Intersect(groups).Any()))
            .Select(s => s.As<AlarmSchemeInfo>().With(i => i.Details = details.FindAll(d => d.SchemeID == s.ID)));
    }

    public Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail(int id) => _db.AlarmInfoDetail.Where(d => d.SchemeID == id).ToListAsync();

    public Task<List<string>> GetTagNameList(IndecatorM model) =>
        _db.DeviceSensor.Where(s => HistoryData.Split(model.DeviceCode).Contains(s.DeviceCode) && s.Name == model.IndexName && s.TagName != null).Select(s => s.TagName).Distinct().ToListAsync();

    /// <summary>
    /// Uses the same scope resolution as the alarm check, then keeps the rules for this indicator.
    /// </summary>
    public async Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule(string deviceCode, string indexName) =>
        _db.Rules([deviceCode]).Where(x => x.R.SensorName == indexName).Select(x => x.R);

    /// <summary>
    /// Groups every enabled rule by sensor name across all schemes.
    /// </summary>
    public async Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType) => _db.Started().Where(x => deviceType == null || x.S.DeviceType == deviceType)
        .GroupBy(x => x.R.SensorName, x => x.R).Select(g => new AlarmReturnInfo { SensorName = g.Key, Rules = g.ToList() }).ToList();

    // sensorIds: indicator names
    public async Task<double> GetSensorPassRate(string deviceCodes, string sensorIds, DateTime dateFrom, DateTime dateTo)
    {
        var codes = HistoryData.Split(deviceCodes);
        var values = await _db.His(codes, HistoryData.Split(sensorIds), dateFrom, dateTo).ToListAsync();
        var rules = _db.Rules(codes);
        // Example: 200 values with 10 out of range under any applicable rule gives 95.
        return Rate(values.Count(h => !rules.Any(r => r.Code == h.DeviceCode && r.R.SensorName == h.SensorName && r.R.Out(h.Value))), values.Count);
    }

    public Task<List<AlarmEvent>> GetAlarmEventTypeList() => _db.AlarmEvent.ToListAsync();

    public async Task<bool> AlertCacheUsers()
    {
        // Stores a snapshot of the users set to receive alarms under "AlarmUsers". Calling it
        // again refreshes the snapshot.
        _cache.Set("AlarmUsers", await _db.PandaUser.Where(u => u.ReceiveAlarm).ToListAsync());
        return true;
    }

    public async Task AddAlarmFeedBack(int alertID, string userName, string words, bool IsTransWorkOrder)
    {
        var a = await _db.AlarmRecord.FindAsync(alertID);
        (a.FeedBack, a.FeedBackUser, a.FeedBackTime) = (words, userName, DateTime.Now);
        // The repair order is added before the save, so the feedback and the order are stored
        // together.
        if (IsTransWorkOrder) Order(a, userName);
        await _db.SaveChangesAsync();
    }

    public async Task AutoTurnToRepairOrder()
    {
        // The threshold comes from configuration, 60 minutes by default. Example: at 60, open
        // offline alarms raised over an hour ago with no order get one created by "系统".
        var time = DateTime.Now.AddMinutes(-int.Parse(ConfigHelper.Get("OfflineAlarmOrderMinutes", "60")));
        (await _db.AlarmRecord.Where(a => a.Type == "离线" && a.EndTime == null && a.AlarmTime <= time && !_db.RepairOrder.Any(o => o.AlarmID == a.ID)).ToListAsync()).ForEach(a => Order(a, "系统"));
        await _db.SaveChangesAsync();
    }

    private void Order(AlarmRecord a, string user) => _db.RepairOrder.Add(new RepairOrder { AlarmID = a.ID, DeviceCode = a.DeviceCode, Content = a.Content, Creator = user, CreateTime = DateTime.Now });

    public async Task<bool> IsJobStart() => AlarmJob.Running;

    public async Task<JSONResult.Status> StopDBJob()
    {
        // Returns code 9999 if the job was already paused. In either case Running ends up false.
        var status = AlarmJob.Running ? new JSONResult.Status() : new JSONResult.Status { statusCode = "9999", errMsg = "数据库报警任务未运行" };
        AlarmJob.Running = false;
        return status;
    }

    public async Task DisableTrigger() => AlarmJob.Trigger = false;

    public async Task EndAlarm()
    {
        // Turns off platform mode when it is on. Otherwise it pauses the local job and clears
        // Trigger.
        if (await IsIOTAlarm()) await StopIOTAlarm();
        else AlarmJob.Running = AlarmJob.Trigger = false;
    }

    public Task<bool> IsIOTAlarm() => Iot<bool>(HttpMethod.Get, "mode");

    public Task<bool> StartIOTAlarm() => Iot<bool>(HttpMethod.Post, "mode/" + true);

    public Task StopIOTAlarm() => Iot<bool>(HttpMethod.Post, "mode/" + false);

    public async Task RegAlarmListener()
    {
        // Each enabled rule is registered in turn under its rule ID, together with its scheme.
        foreach (var (s, r) in _db.Started()) await Iot<int>(HttpMethod.Put, "listeners/" + r.ID, new { Scheme = s, Rule = r });
    }

    public Task DeleteAlarmListener() => Iot<int>(HttpMethod.Delete, "listeners");

    private async Task<T> Iot<T>(HttpMethod method, string path, object body = null)
    {
        // The URL is the configured platform address followed by "/alarm/" and the path. The body
        // may be null.
        var response = await _httpClientFactory.CreateClient().SendAsync(new HttpRequestMessage(method, ConfigHelper.Get("IotPlatformUrl") + "/alarm/" + path) { Content = JsonContent.Create(body) });
        // A non-success status throws. Otherwise the JSON body is read as T.
        return await response.EnsureSuccessStatusCode().Content.ReadFromJsonAsync<T>();
    }
}
