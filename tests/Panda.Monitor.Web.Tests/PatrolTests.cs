namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class PatrolTests
{
    private readonly AppFixture _app;
    private readonly HttpClient _c;

    public PatrolTests(AppFixture app) => (_app, _c) = (app, app.CreateClient());

    private async Task<JsonElement> Get(string url) => await AppFixture.Json(await _c.GetAsync("/api/Patrol/" + url));

    private async Task<HttpResponseMessage> Post(string url, object body) => (await _c.PostAsJsonAsync("/api/Patrol/" + url, body)).EnsureSuccessStatusCode();

    [Fact]
    public async Task SchemeRunsItsChecksAndKeepsRecordsDetailsAndLogs()
    {
        _app.Seed(new PandaDevice { Code = "B7P-1", DeviceType = "B7P" }, new PandaDevice { Code = "B7P-2" }, new DeviceSensor { DeviceCode = "B7P-1", Name = "压", Value = 9, Time = DateTime.Now },
            new DeviceIndicatorConfig { DeviceType = "B7P", Name = "压", MaxValue = 5 }, new AlarmRecord { DeviceCode = "B7P-1", AlarmTime = DateTime.Now });
        const string name = "B7巡检";
        await Post("AddInspectionScheme", new { Name = name + "0", DeviceCodes = new[] { "B7P-1" } });
        var id = (await Get("GetInspectionSchemeList?schemeName=" + name))[0].GetProperty("id").GetInt32();
        await Post("EditInspectionScheme", new { ID = id, Name = name, CheckOnline = true, CheckAlarm = true, CheckIndicator = true, DeviceCodes = new[] { "B7P-1", "B7P-2" } });
        Assert.Equal("2,2", $"{(await Get("GetInspectionSchemeList?schemeName=" + name))[0].GetProperty("deviceCount")},{(await Get($"GetSchemeDevices?schemeId={id}")).GetProperty("devices").GetArrayLength()}");
        await _c.GetAsync($"/api/Patrol/ExcutePatrolJob?schemeId={id}");
        await _c.GetAsync($"/api/Patrol/SettingInspectionSchemeState?id={id}");
        Assert.True((await Get($"GetInspectionSchemeInfo?id={id}")).GetProperty("isOpen").GetBoolean());
        await _c.GetAsync($"/api/Patrol/ExcutePatrolJob?schemeId={id}");
        Assert.Equal(1, (await Get($"GetPatrolJobLogs?schemeIds={id}")).GetArrayLength());
        var r = (await AppFixture.Json(await Post("GetPartrolRecordList", new { schemeName = name, result = false }))).GetProperty("list")[0];
        Assert.Equal("22", $"{r.GetProperty("deviceCount")}{r.GetProperty("failCount")}");
        var failed = await AppFixture.Json(await Post("GetPatrolRecordDetail", new { recordId = r.GetProperty("id").GetInt32(), onlyFailed = true }));
        Assert.Equal("B7P-1报警1条未结束报警,B7P-1指标压:9,B7P-2在线离线", string.Join(",", failed.EnumerateArray().Select(d => $"{d.GetProperty("deviceCode")}{d.GetProperty("item")}{d.GetProperty("content")}").Order()));
        var xlsx = await _c.GetByteArrayAsync("/api/Patrol/ExportPatrolInfos?result=false&schemeName=" + name);
        Assert.Equal(1, MiniExcelLibs.MiniExcel.Query(new System.IO.MemoryStream(xlsx), true).Count());
        await _c.GetAsync($"/api/Patrol/DelInspectionScheme?id={id}");
        Assert.False(_app.Query(db => db.PatrolSchemeDevice.Any(d => d.SchemeID == id)));
    }
}
