using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class AlarmSchemeTests
    {
        private readonly AppFixture _app;

        public AlarmSchemeTests(AppFixture app) => _app = app;

        private async Task<JsonElement> Get(string action) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/Alarm/" + action));

        private async Task<string> Call(string action) => await (await _app.CreateClient().GetAsync("/api/Alarm/" + action)).Content.ReadAsStringAsync();

        [Fact]
        public async Task SchemesGiveRulesTagsAndPassRate()
        {
            var c = _app.CreateClient();
            _app.Seed(new PandaDevice { Code = "B5-S1", DeviceType = "B5-S" }, new DeviceSensor { DeviceCode = "B5-S1", Name = "压力", TagName = "T1" },
                new SensorHistory { DeviceCode = "B5-S1", SensorName = "压力", Time = new DateTime(2026, 1, 1), Value = 0.5 }, new SensorHistory { DeviceCode = "B5-S1", SensorName = "压力", Time = new DateTime(2026, 1, 2), Value = 2 });
            var id = (await AppFixture.Json(await c.PostAsJsonAsync("/api/Alarm/InsertAlarmSchemeName", new AlarmSchem { Name = "B5方案", DeviceType = "B5-S", DeviceCodes = "B5-S1", State = true }))).GetInt32();
            await c.PostAsJsonAsync("/api/Alarm/SaveAlarmInfoDetail", new AlarmInfoDetail { SchemeID = id, SensorName = "压力", UpperLimit = 1, LowerLimit = 0, Level = 2 });
            Assert.Equal(1, (await Get("GetAlarmSchemeList?deviceType=B5-S&devicecodes=B5-S1"))[0].GetProperty("details").GetArrayLength());
            Assert.Equal(0, (await Get("GetAlarmSchemeList?deviceType=B5-S&groupNames=B5-无")).GetArrayLength());
            Assert.Equal("报警策略明细不存在", await (await c.PostAsJsonAsync("/api/Alarm/UpdateAlarmInfoDetail", new AlarmInfoDetail { ID = -1 })).Content.ReadAsStringAsync());
            Assert.Equal("T1", (await AppFixture.Json(await c.PostAsJsonAsync("/api/Alarm/GetTagNameList", new IndecatorM { DeviceCode = "B5-S1", IndexName = "压力" })))[0].GetString());
            Assert.Equal(1, (await Get("GetSensorAlarmRule?deviceCode=B5-S1&indexName=压力"))[0].GetProperty("upperLimit").GetDouble());
            Assert.Equal("压力", (await Get("GetDeviceAlarmRule?deviceType=B5-S"))[0].GetProperty("sensorName").GetString());
            Assert.Equal(50, (await Get("GetSensorPassRate?dateFrom=2025-12-01&dateTo=2026-02-01&deviceCodes=B5-S1&sensorIds=压力")).GetDouble());
            var scheme = await AppFixture.Json(await c.PostAsJsonAsync("/api/Device/GetDeviceAlarmScheme", new[] { new AlarmSchemeSearch { DeviceCode = "B5-S1", SensorName = "压力" } }));
            Assert.Equal("B5方案", scheme[0].GetProperty("rules")[0].GetProperty("schemeName").GetString());
            Assert.Equal("", await Call($"StopAlarmScheme?id={id}"));
            Assert.Equal(0, (await Get("GetSensorAlarmRule?deviceCode=B5-S1&indexName=压力")).GetArrayLength());
            Assert.Equal("", await Call($"DeleteAlarmScheme?id={id}"));
            Assert.Equal(0, (await Get($"GetAlarmSchemeDetail?id={id}")).GetArrayLength());
        }

        [Fact]
        public async Task DatabaseJobOpensAndEndsAlarmsAndSourceSwitchesToPlatform()
        {
            _app.Seed(new PandaDevice { Code = "B5-E1", DeviceType = "B5-E" }, new AlarmSchem { Name = "E", DeviceType = "B5-E", State = true });
            _app.Seed(new AlarmInfoDetail { SchemeID = _app.Query(db => db.AlarmSchem.Single(s => s.DeviceType == "B5-E").ID), SensorName = "液位", UpperLimit = 3, Level = 3 });
            _app.Seed(new DeviceSensor { DeviceCode = "B5-E1", Name = "液位", Value = 5 });
            List<AlarmRecord> Alarms() => _app.Query(db => db.AlarmRecord.Where(a => a.DeviceCode == "B5-E1").ToList());
            Assert.True(Alarms().Single().EndTime == null && Alarms().Single().Level == 3);
            _app.Query(db => { db.DeviceSensor.Single(s => s.DeviceCode == "B5-E1").Value = 1; return db.SaveChanges(); });
            Assert.NotNull(Alarms().Single().EndTime);
            Assert.True((await Get("CheckAlarmListener")).GetBoolean());

            await Call("DeleteAlarmListener");
            Assert.Contains("启动物联报警服务失败！", await Call("ChangeToIOTAlarm"));
            await Call("RegAlarmListener");
            Assert.Equal("", await Call("ChangeToIOTAlarm"));
            Assert.True((await Get("IsIOTAlarm")).GetBoolean());
            _app.Query(db => { db.DeviceSensor.Single(s => s.DeviceCode == "B5-E1").Value = 9; return db.SaveChanges(); });
            Assert.Single(Alarms());
            await Call("EndAlarm");
            Assert.False((await Get("IsIOTAlarm")).GetBoolean());
            Assert.Contains("数据库报警任务未运行", await Call("ChangeToIOTAlarm"));
            Assert.False((await Get("CheckAlarmListener")).GetBoolean());
        }

        [Fact]
        public async Task FeedBackOpensRepairOrdersAndContactsAreCached()
        {
            var old = DateTime.Now.AddHours(-2);
            _app.Seed(new AlarmRecord { DeviceCode = "B5-F1", Type = "离线", AlarmTime = old }, new AlarmRecord { DeviceCode = "B5-F2", Type = "离线", AlarmTime = old },
                new AlarmRecord { DeviceCode = "B5-F3", Type = "离线", AlarmTime = DateTime.Now }, new AlarmEvent { Name = "B5-事件" }, new PandaUser { Name = "B5-U", ReceiveAlarm = true });
            var id = _app.Query(db => db.AlarmRecord.Single(a => a.DeviceCode == "B5-F1").ID);
            await Call($"AddAlarmFeedBack?alertID={id}&userName=张三&words=已修复&IsTransWorkOrder=true");
            Assert.Equal("已修复", _app.Query(db => db.AlarmRecord.Find(id).FeedBack));
            await Call("AutoTurnToRepairOrder");
            await Call("AutoTurnToRepairOrder");
            Assert.Equal("B5-F1张三,B5-F2系统", _app.Query(db => string.Join(",", db.RepairOrder.Where(o => o.DeviceCode.StartsWith("B5-F")).OrderBy(o => o.DeviceCode).Select(o => o.DeviceCode + o.Creator))));
            Assert.Contains((await Get("GetAlarmEventTypeList")).EnumerateArray(), e => e.GetProperty("name").GetString() == "B5-事件");
            Assert.True((await Get("AlertCacheUsers")).GetBoolean());
            Assert.Contains(_app.Services.GetRequiredService<ICacheService>().Get<List<PandaUser>>("AlarmUsers"), u => u.Name == "B5-U");
        }
    }
}
