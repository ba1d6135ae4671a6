/*
 * Walks an inspection scheme through its whole life. It is created, edited to check online state,
 * alarms and indicators for two devices, run, switched on, run again, then queried, exported and
 * deleted. IDs are cut out of the response text after the first 'id': marker.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class PatrolTests(AppFixture app)
{
    Task<string> P(string u, object b = null) => app.Api("Patrol/" + u, b);

    [Fact]
    public async Task SchemesRunsAndRecords()
    {
        // B7P-1 reads 9 against a limit of 5 and has an alarm. B7P-2 has no reading, so both
        // devices are expected to fail.
        app.Seed(new PandaDevice { Code = "B7P-1", DeviceType = "B7P" }, new PandaDevice { Code = "B7P-2" }, new DeviceSensor { DeviceCode = "B7P-1", Name = "压", Value = 9 },
            new DeviceIndicatorConfig { DeviceType = "B7P", Name = "压", MaxValue = 5 }, new AlarmRecord { DeviceCode = "B7P-1" });
        await P("AddInspectionScheme", new { Name = "B7", DeviceCodes = new[] { "B7P-1" } });
        var id = (await P("GetInspectionSchemeList?schemeName=B7")).Split("'id':")[1].Split(',')[0];
        await P("EditInspectionScheme", new { ID = id, Name = "B7", CheckOnline = true, CheckAlarm = true, CheckIndicator = true, DeviceCodes = new[] { "B7P-1", "B7P-2" } });
        // off: no automatic run
        foreach (var a in "ExcutePatrolJob?schemeId= SettingInspectionSchemeState?id= ExcutePatrolJob?schemeId=".Split()) await P(a + id);
        var r = await P("GetPartrolRecordList", new { schemeName = "B7", result = false });
        // The failed-only detail must list 压:9 for B7P-1 and show B7P-2 as offline.
        Assert.Matches("'isOpen':true.*'B7P-2'].*'2台设备异常'.*'totalCount':1.*2,'failCount':2(?!.*true).*1条.*压:9.*B7P-2.*离线",
            await P("GetInspectionSchemeInfo?id=" + id) + await P("GetPatrolJobLogs?schemeIds=" + id) + r
            + await P("GetPatrolRecordDetail", new { recordId = r.Split("'id':")[1].Split(',')[0], onlyFailed = true }));
        Assert.Single(MiniExcelLibs.MiniExcel.Query(new MemoryStream(await app.CreateClient().GetByteArrayAsync("/api/Patrol/ExportPatrolInfos?schemeName=B7")), true));
        await P("DelInspectionScheme?id=" + id);
        // Deleting the scheme must also remove its device links.
        Assert.False(app.Query(db => db.PatrolSchemeDevice.Any(x => x.SchemeID + "" == id)));
    }
}
