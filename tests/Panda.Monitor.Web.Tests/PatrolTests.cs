namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class PatrolTests(AppFixture app)
{
    private readonly HttpClient _c = app.CreateClient();

    private Task<JsonElement> Get(string url) => _c.GetFromJsonAsync<JsonElement>("/api/Patrol/" + url);

    private Task<HttpResponseMessage> Post(string url, object body) => _c.PostAsJsonAsync("/api/Patrol/" + url, body);

    private static string S(JsonElement e, string p) => e.GetProperty(p).ToString();

    [Fact]
    public async Task SchemeRunsItsChecksAndKeepsRecordsDetailsAndLogs()
    {
        app.Seed(new PandaDevice { Code = "B7P-1", DeviceType = "B7P" }, new PandaDevice { Code = "B7P-2" }, new DeviceSensor { DeviceCode = "B7P-1", Name = "压", Value = 9, Time = DateTime.Now },
            new DeviceIndicatorConfig { DeviceType = "B7P", Name = "压", MaxValue = 5 }, new AlarmRecord { DeviceCode = "B7P-1", AlarmTime = DateTime.Now });
        await Post("AddInspectionScheme", new { Name = "B7", DeviceCodes = new[] { "B7P-1" } });
        var id = (await Get("GetInspectionSchemeList?schemeName=B7"))[0].GetProperty("id");
        await Post("EditInspectionScheme", new { ID = id, Name = "B7", CheckOnline = true, CheckAlarm = true, CheckIndicator = true, DeviceCodes = new[] { "B7P-1", "B7P-2" } });
        // switched off, it does not run automatically: one log
        foreach (var url in new[] { "ExcutePatrolJob?schemeId=", "SettingInspectionSchemeState?id=", "ExcutePatrolJob?schemeId=" }) await _c.GetAsync($"/api/Patrol/{url}{id}");
        Assert.Equal("2,2,True,1", string.Join(",", S((await Get("GetInspectionSchemeList?schemeName=B7"))[0], "deviceCount"), (await Get($"GetSchemeDevices?schemeId={id}")).GetProperty("devices").GetArrayLength(),
            S(await Get($"GetInspectionSchemeInfo?id={id}"), "isOpen"), (await Get($"GetPatrolJobLogs?schemeIds={id}")).GetArrayLength()));
        var r = (await AppFixture.Json(await Post("GetPartrolRecordList", new { schemeName = "B7", result = false }))).GetProperty("list")[0];
        var failed = await AppFixture.Json(await Post("GetPatrolRecordDetail", new { recordId = r.GetProperty("id"), onlyFailed = true }));
        Assert.Equal("22:B7P-1报警1条未结束报警,B7P-1指标压:9,B7P-2在线离线", S(r, "deviceCount") + S(r, "failCount") + ":"
            + string.Join(",", failed.EnumerateArray().Select(d => S(d, "deviceCode") + S(d, "item") + S(d, "content")).Order()));
        Assert.Single(MiniExcelLibs.MiniExcel.Query(new MemoryStream(await _c.GetByteArrayAsync("/api/Patrol/ExportPatrolInfos?result=false&schemeName=B7")), true));
        await _c.GetAsync($"/api/Patrol/DelInspectionScheme?id={id}");
        Assert.False(app.Query(db => db.PatrolSchemeDevice.Any(d => d.SchemeID == id.GetInt32())));
    }
}
