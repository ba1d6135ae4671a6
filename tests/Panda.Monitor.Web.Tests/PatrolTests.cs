using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class PatrolTests
    {
        private readonly AppFixture _app;
        private readonly HttpClient _c;

        public PatrolTests(AppFixture app) => (_app, _c) = (app, app.CreateClient());

        private async Task<System.Text.Json.JsonElement> Get(string url) => await AppFixture.Json(await _c.GetAsync("/api/Patrol/" + url));

        [Fact]
        public async Task SchemeRunsItsChecksAndKeepsRecordsDetailsAndLogs()
        {
            _app.Seed(new PandaDevice { Code = "B7P-1", DeviceType = "B7P" }, new PandaDevice { Code = "B7P-2", DeviceType = "B7P" },
                new DeviceSensor { DeviceCode = "B7P-1", Name = "压力", Value = 9, Time = DateTime.Now }, new DeviceSensor { DeviceCode = "B7P-2", Name = "压力", Value = 1, Time = DateTime.Now.AddDays(-1) },
                new DeviceIndicatorConfig { DeviceType = "B7P", Name = "压力", MinValue = 0, MaxValue = 5 }, new AlarmRecord { DeviceCode = "B7P-1", AlarmTime = DateTime.Now });
            var name = "B7巡检" + Guid.NewGuid();
            (await _c.PostAsJsonAsync("/api/Patrol/AddInspectionScheme", new { Name = name + "0", DeviceCodes = new[] { "B7P-1" } })).EnsureSuccessStatusCode();
            var id = (await Get("GetInspectionSchemeList?schemeName=" + name)).EnumerateArray().Single().GetProperty("id").GetInt32();
            var edit = new { ID = id, Name = name, CheckOnline = true, CheckAlarm = true, CheckIndicator = true, DeviceCodes = new[] { "B7P-1", "B7P-2" } };
            (await _c.PostAsJsonAsync("/api/Patrol/EditInspectionScheme", edit)).EnsureSuccessStatusCode();
            var s = (await Get("GetInspectionSchemeList?schemeName=" + name)).EnumerateArray().Single();
            Assert.Equal((2, false), (s.GetProperty("deviceCount").GetInt32(), s.GetProperty("isOpen").GetBoolean()));
            Assert.Equal(2, (await Get($"GetSchemeDevices?schemeId={id}")).GetProperty("devices").GetArrayLength());
            await _c.GetAsync($"/api/Patrol/ExcutePatrolJob?schemeId={id}");
            await _c.GetAsync($"/api/Patrol/SettingInspectionSchemeState?id={id}");
            Assert.True((await Get($"GetInspectionSchemeInfo?id={id}")).GetProperty("isOpen").GetBoolean());
            await _c.GetAsync($"/api/Patrol/ExcutePatrolJob?schemeId={id}&isAuto=true");
            Assert.Single((await Get($"GetPatrolJobLogs?schemeIds={id}")).EnumerateArray());
            var q = new { schemeName = name, result = false };
            var r = (await AppFixture.Json(await _c.PostAsJsonAsync("/api/Patrol/GetPartrolRecordList", q))).GetProperty("list").EnumerateArray().Single();
            Assert.Equal((2, 2), (r.GetProperty("deviceCount").GetInt32(), r.GetProperty("failCount").GetInt32()));
            var failed = await AppFixture.Json(await _c.PostAsJsonAsync("/api/Patrol/GetPatrolRecordDetail", new { recordId = r.GetProperty("id").GetInt32(), onlyFailed = true }));
            Assert.Equal("B7P-1报警1条未结束报警,B7P-1指标压力:9,B7P-2在线离线", string.Join(",", failed.EnumerateArray().Select(d => $"{d.GetProperty("deviceCode")}{d.GetProperty("item")}{d.GetProperty("content")}").OrderBy(x => x)));
            var xlsx = await _c.GetAsync("/api/Patrol/ExportPatrolInfos?result=false&schemeName=" + name);
            Assert.Equal("PK", System.Text.Encoding.ASCII.GetString((await xlsx.Content.ReadAsByteArrayAsync())[..2]));
            await _c.GetAsync($"/api/Patrol/DelInspectionScheme?id={id}");
            Assert.False(_app.Query(db => db.PatrolSchemeDevice.Any(d => d.SchemeID == id)));
        }
    }
}
