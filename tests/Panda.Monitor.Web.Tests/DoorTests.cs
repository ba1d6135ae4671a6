/*
 * Exercises the Door endpoints against data seeded into a static fixture reference that both tests
 * share. Reads chains many calls and matches one regex over their concatenated output in call
 * order. Config creates door 6D3, binds users and devices, unbinds one device and deletes the
 * door, then checks the results the same way.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DoorTests
{
    /// <summary>
    /// Set by the first instance constructed. G reads it, which is why G can be static.
    /// </summary>
    static AppFixture _app;

    public DoorTests(AppFixture app)
    {
        // xUnit creates a new instance for each test, and without this guard each one would seed
        // the same rows again.
        if (_app != null) return;
        _app = app;
        // Two passes by user 6U at door 6D1, at 08:00 and 09:00 on the same day. The Reads pattern
        // expects a count of 2 and a last pass at 09.
        PersonTrackRecordResult P(int h) => new() { DoorCode = "6D1", UserCode = "6U", PassTime = new DateTime(2026, 1, 1, h, 0, 0) };
        app.Seed(new OrganNameResult { ID = 606, Name = "6N" }, new PandaUser { ID = 606, Account = "6A" }, new PandaDevice { Code = "6R" }, new PandaDevice { Code = "6C1" }, P(8), P(9),
            new DeviceSensor { DeviceCode = "6C1", Time = DateTime.Now }, new DoorInfoResult { Code = "6D4", UnitID = 606, DeviceCode = "6R" },
            new DoorInfoResult { Code = "6D1", Name = "门1", UnitID = 606, DeviceCode = "6C1", Platform = "ISC", IndexCode = "DOOR-1" }, new AlarmRecord { DeviceCode = "6D1", Level = 2 },
            new DoorUserResult { DoorCode = "6D1", UserCode = "6V", UserName = "" }, new DoorUserResult { ID = 607, DoorCode = "6D3" },
            new DeviceAccessUser { GroupID = 606, UserID = 606 }, new DeviceAccessDevice { GroupID = 606, DeviceCode = "6C1" });
    }

    /// <summary>
    /// Splits the space-separated list, calls each entry under Door/ with the same body, and
    /// concatenates the responses in order so one pattern can check them all.
    /// </summary>
    static async Task<string> G(string urls, object body = null) { var s = ""; foreach (var u in urls.Split(' ')) s += await _app.Api("Door/" + u, body); return s; }

    /// <summary>
    /// The access log filter starts at 08:30, so only the 09:00 pass is counted there.
    /// </summary>
    [Fact]
    public async Task Reads() => Assert.Matches("count.:2,.firstTime.{14}08.*T09.*T08.*T09.*6N.*6V.*:2,.onLine.:1,.offLine.:1,.alarm.:1.*total.:1,.*lastPass.{14}09.*Count.:1.*open.:false.*open.:true,.close.:false.*'2','name':'6D1'",
        await G("GetPersonTrackStaticsList GetPersonTrackRecord?UserCode=6U&UnitID=606 GetMenJinOrganName GetMenJinUserInfoResult DoorStatisAnalysis?UnitID=606 "
            + "GetACSDevieSum?userID=606&userAccess=true GetDoorRealInfo?Name=6D1 GetDoorAccessLog?Name=6U&StartTime=2026-01-01T08:30 GetDoorAbility?Code=6D4 GetDoorAbility?Code=6D1") + await G("GetDoorAlarmRealLevelInfo", new[] { "6D1" }));

    [Fact]
    public async Task Config()
    {
        var d3 = new { Code = "6D3", Name = "门3", UnitID = 606 };
        // Saved first under name X. The multi-save below then writes the original name that the
        // detail lookup expects.
        await G("SaveDoorInfo", d3 with { Name = "X" });
        await G("MultiSaveDoorInfo", new[] { d3 });
        await G("SaveDoorUser", new { DoorCode = "6D3", UserIDs = new[] { 606 } });
        await G("BandDoorDevice", new { DoorCode = "6D3", DeviceCodes = new[] { "6C1", "6R" } });
        await G("DeleteDeviceDoorBand", new { DoorCode = "6D3", DeviceCodes = new[] { "6R" } });
        // After 6R is unbound only 6C1 remains, with a null name. Deleting user 607 and then door
        // 6D3 leaves the later user and real-info lookups with counts of 0.
        Assert.Matches("Count.:1.*6N.*门3.*\\[{.code.:.6C1.,.name.:null}].*Count.:1.*6A.*Count.:0.*Count.:0", await G("GetDoorInfoList?Name=6D3 "
            + "GetDoorDetailByCode?code=6D3 DeleteDoorUserByCodes?codes=607 GetDoorUserByCode?Code=6D3 DeleteDoorByCode?code=6D3 GetDoorUserByCode?Code=6D3 GetDoorRealInfoNew?Name=6D3"));
    }
}
