using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using static Panda.Monitor.Infrastructure.AlarmRules;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 报警策略、规则、报警源与报警反馈
    /// </summary>
    public partial class AlarmService
    {
        public async Task<int> InsertAlarmSchemeName(AlarmSchem schem)
        {
            _db.AlarmSchem.Add(schem);
            await _db.SaveChangesAsync();
            return schem.ID;
        }

        public async Task SaveAlarmInfoDetail(AlarmInfoDetail detail)
        {
            _db.AlarmInfoDetail.Add(detail);
            await _db.SaveChangesAsync();
        }

        public async Task<string> UpdateAlarmInfoDetail(AlarmInfoDetail detail)
        {
            if (!await _db.AlarmInfoDetail.AnyAsync(d => d.ID == detail.ID)) return "报警策略明细不存在";
            _db.AlarmInfoDetail.Update(detail);
            await _db.SaveChangesAsync();
            return "修改成功";
        }

        public async Task DeleteAlarmScheme(int id)
        {
            _db.AlarmInfoDetail.RemoveRange(_db.AlarmInfoDetail.Where(d => d.SchemeID == id));
            _db.AlarmSchem.RemoveRange(_db.AlarmSchem.Where(s => s.ID == id));
            await _db.SaveChangesAsync();
        }

        public Task StopAlarmScheme(int id) => _db.AlarmSchem.Where(s => s.ID == id).ExecuteUpdateAsync(s => s.SetProperty(x => x.State, false));

        public Task StartAlarmScheme(int id) => _db.AlarmSchem.Where(s => s.ID == id).ExecuteUpdateAsync(s => s.SetProperty(x => x.State, true));

        public async Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes, string groupNames)
        {
            string[] codes = Split(devicecodes), groups = Split(groupNames);
            var list = (await _db.AlarmSchem.Where(s => (deviceType == null || s.DeviceType == deviceType) && (alarmType == null || s.AlarmType == alarmType) && (name == null || s.Name.Contains(name)))
                .Select(s => new AlarmSchemeInfo { ID = s.ID, Name = s.Name, DeviceType = s.DeviceType, AlarmType = s.AlarmType, DeviceCodes = s.DeviceCodes, GroupNames = s.GroupNames, State = s.State }).ToListAsync())
                .Where(s => (codes.Length == 0 || Split(s.DeviceCodes).Intersect(codes).Any()) && (groups.Length == 0 || Split(s.GroupNames).Intersect(groups).Any())).ToList();
            var ids = list.Select(s => s.ID).ToList();
            var details = await _db.AlarmInfoDetail.Where(d => ids.Contains(d.SchemeID)).ToListAsync();
            list.ForEach(s => s.Details = details.Where(d => d.SchemeID == s.ID).ToList());
            return list;
        }

        public Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail(int id) => _db.AlarmInfoDetail.Where(d => d.SchemeID == id).ToListAsync();

        public Task<List<string>> GetTagNameList(IndecatorM model)
        {
            var codes = Split(model.DeviceCode);
            return _db.DeviceSensor.Where(s => codes.Contains(s.DeviceCode) && s.Name == model.IndexName && s.TagName != null).Select(s => s.TagName).Distinct().ToListAsync();
        }

        public Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule(string deviceCode, string indexName) =>
            Task.FromResult(_db.Rules(new[] { deviceCode }).Where(x => x.R.SensorName == indexName).Select(x => x.R));

        public Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType) =>
            Task.FromResult(_db.Started().Where(x => deviceType == null || x.S.DeviceType == deviceType)
                .GroupBy(x => x.R.SensorName).Select(g => new AlarmReturnInfo { SensorName = g.Key, Rules = g.Select(x => x.R).ToList() }).ToList());

        /// <summary>
        /// 时段内历史值处于限值内的百分比；sensorIds为指标名称
        /// </summary>
        public async Task<double> GetSensorPassRate(string deviceCodes, string sensorIds, DateTime dateFrom, DateTime dateTo)
        {
            string[] codes = Split(deviceCodes), names = Split(sensorIds);
            var values = await _db.SensorHistory.Where(h => codes.Contains(h.DeviceCode) && names.Contains(h.SensorName) && h.Time >= dateFrom && h.Time <= dateTo).ToListAsync();
            var rules = _db.Rules(codes);
            var pass = values.Count(h => !rules.Any(r => r.Code == h.DeviceCode && r.R.SensorName == h.SensorName && r.R.Out(h.Value)));
            return values.Count == 0 ? 0 : Math.Round(100.0 * pass / values.Count, 2);
        }

        public Task<List<AlarmEvent>> GetAlarmEventTypeList() => _db.AlarmEvent.ToListAsync();

        public async Task<bool> AlertCacheUsers()
        {
            _cache.Set("AlarmUsers", await _db.PandaUser.Where(u => u.ReceiveAlarm).ToListAsync());
            return true;
        }

        public async Task AddAlarmFeedBack(int alertID, string userName, string words, bool IsTransWorkOrder)
        {
            var alarm = await _db.AlarmRecord.FindAsync(alertID) ?? throw new Exception("报警不存在");
            alarm.FeedBack = words;
            alarm.FeedBackUser = userName;
            alarm.FeedBackTime = DateTime.Now;
            if (IsTransWorkOrder) _db.RepairOrder.Add(Order(alarm, userName));
            await _db.SaveChangesAsync();
        }

        public async Task AutoTurnToRepairOrder()
        {
            var time = DateTime.Now.AddMinutes(-int.Parse(ConfigHelper.Get("OfflineAlarmOrderMinutes", "60")));
            var list = await _db.AlarmRecord.Where(a => a.Type == "离线" && a.EndTime == null && a.AlarmTime <= time && !_db.RepairOrder.Any(o => o.AlarmID == a.ID)).ToListAsync();
            _db.RepairOrder.AddRange(list.Select(a => Order(a, "系统")));
            await _db.SaveChangesAsync();
        }

        private static RepairOrder Order(AlarmRecord a, string user) => new RepairOrder { AlarmID = a.ID, DeviceCode = a.DeviceCode, Content = a.Content, Creator = user, CreateTime = DateTime.Now };

        public Task<bool> IsJobStart() => Task.FromResult(AlarmJob.Running);

        public Task<JSONResult.Status> StopDBJob()
        {
            var status = AlarmJob.Running ? new JSONResult.Status() : new JSONResult.Status { statusCode = "9999", errMsg = "数据库报警任务未运行" };
            AlarmJob.Running = false;
            return Task.FromResult(status);
        }

        public Task DisableTrigger()
        {
            AlarmJob.Trigger = false;
            return Task.CompletedTask;
        }

        public async Task EndAlarm()
        {
            if (await IsIOTAlarm()) await StopIOTAlarm();
            else
            {
                await StopDBJob();
                await DisableTrigger();
            }
        }

        public Task<bool> IsIOTAlarm() => Iot<bool>(HttpMethod.Get, "mode");

        public Task<bool> StartIOTAlarm() => Iot<bool>(HttpMethod.Post, "mode/true");

        public Task StopIOTAlarm() => Iot<bool>(HttpMethod.Post, "mode/false");

        public async Task RegAlarmListener()
        {
            foreach (var (s, r) in _db.Started())
                await Iot<int>(HttpMethod.Put, "listeners/" + r.ID, new { s.DeviceType, s.DeviceCodes, s.GroupNames, Rule = r });
        }

        public Task DeleteAlarmListener() => Iot<int>(HttpMethod.Delete, "listeners");

        /// <summary>
        /// 物联平台报警接口
        /// </summary>
        private async Task<T> Iot<T>(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, ConfigHelper.Get("IotPlatformUrl") + "/alarm/" + path) { Content = body == null ? null : JsonContent.Create(body) };
            var response = await _httpClientFactory.CreateClient().SendAsync(request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<T>();
        }
    }
}
