namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class PatrolTests(AppFixture app)
{
    private readonly HttpClient _c = app.CreateClient();

    private Task<JsonElement> Get(string url) => _c.GetFromJsonAsync<JsonElement>("/api/Patrol/" + url);

    private async Task<JsonElement> Post(string url, object body) => await (await _c.PostAsJsonAsync("/api/Patrol/" + url, body)).Content.ReadFromJsonAsync<JsonElement>();

    [Fact]
    public async Task SchemeRunsItsChecksAndKeepsRecordsDetailsAndLogs()
    {
        app.Seed(new PandaDevice { Code = "B7P-1", DeviceType = "B7P" }, new PandaDevice { Code = "B7P-2" }, new DeviceSensor { DeviceCode = "B7P-1", Name = "压", Value = 9, Time = DateTime.Now },
            new DeviceIndicatorConfig { DeviceType = "B7P", Name = "压", MaxValue = 5 }, new AlarmRecord { DeviceCode = "B7P-1", AlarmTime = DateTime.Now });
        await _c.PostAsJsonAsync("/api/Patrol/AddInspectionScheme", new { Name = "B7", DeviceCodes = new[] { "B7P-1" } });
        var id = (await Get("GetInspectionSchemeList?schemeName=B7"))[0].GetProperty("id");
        await _c.PostAsJsonAsync("/api/Patrol/EditInspectionScheme", new { ID = id, Name = "B7", CheckOnline = true, CheckAlarm = true, CheckIndicator = true, DeviceCodes = new[] { "B7P-1", "B7P-2" } });
        // off, it does not run on its own: one log, from the run after switching it on
        foreach (var url in new[] { "ExcutePatrolJob?schemeId=", "SettingInspectionSchemeState?id=", "ExcutePatrolJob?schemeId=" }) await _c.GetAsync($"/api/Patrol/{url}{id}");
        Assert.Equal("2,2,True,1", string.Join(",", (await Get("GetInspectionSchemeList?schemeName=B7"))[0].GetProperty("deviceCount"), (await Get($"GetSchemeDevices?schemeId={id}")).GetProperty("devices").GetArrayLength(),
            (await Get($"GetInspectionSchemeInfo?id={id}")).GetProperty("isOpen"), (await Get($"GetPatrolJobLogs?schemeIds={id}")).GetArrayLength()));
        var r = (await Post("GetPartrolRecordList", new { schemeName = "B7", result = false })).GetProperty("list")[0];
        var failed = await Post("GetPatrolRecordDetail", new { recordId = r.GetProperty("id"), onlyFailed = true });
        Assert.Equal("22:B7P-1报警1条未结束报警,B7P-1指标压:9,B7P-2在线离线", $"{r.GetProperty("deviceCount")}{r.GetProperty("failCount")}:"
            + string.Join(",", failed.EnumerateArray().Select(d => $"{d.GetProperty("deviceCode")}{d.GetProperty("item")}{d.GetProperty("content")}").Order()));
        Assert.Single(MiniExcelLibs.MiniExcel.Query(new MemoryStream(await _c.GetByteArrayAsync("/api/Patrol/ExportPatrolInfos?result=false&schemeName=B7")), true));
        await _c.GetAsync($"/api/Patrol/DelInspectionScheme?id={id}");
        Assert.False(app.Query(db => db.PatrolSchemeDevice.Any(d => d.SchemeID == id.GetInt32())));
    }
}
