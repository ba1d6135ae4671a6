/*
 * Seeds device B4-O with a status indicator, a controllable B4-T indicator with MaxValue 1, a live
 * value of 2, an alarm, maintenance and repair entries, a repair order, flow, energy and status
 * history, and a notice. It then checks the control-permission, operation, analysis, log, notice
 * and menu endpoints. Most checks concatenate two replies and match them with one regex.
 */
using static Xunit.Assert;
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceOperationTests(AppFixture app)
{
    [Fact]
    public async Task Jobs()
    {
        Task<string> A(string u, object b = null) => app.Api("Device/" + u, b);
        var t = DateTime.Now;
        string s = "1运行状态", o = "B4-O";
        // A reading of v taken h hours before now.
        SensorHistory H(string n, int h, int v) => new() { DeviceCode = o, SensorName = n, Time = t.AddHours(-h), Value = v };
        var n = new NoticeModel();
        app.Seed(n, new PandaDevice { Code = o, DeviceType = o }, new DeviceIndicatorConfig { DeviceType = o, Name = s, Type = "状态" }, new DeviceIndicatorConfig { DeviceType = o, Name = s, Type = "B4-T", MaxValue = 1, IsControl = true },
            new DeviceSensor { DeviceCode = o, Name = s, Value = 2 }, new AlarmRecord { DeviceCode = o, SensorName = s, AlarmTime = t },
            new DeviceLifeCycle { DeviceCode = o, Type = "保养" }, new DeviceLifeCycle { DeviceCode = o, Type = "维修", Time = t }, H("累计流量", 3, 0), H("累计流量", 1, 10), H("累计电量", 3, 0), H("累计电量", 1, 20), H("2累计电量", 3, 0), H("2累计电量", 1, 5), new RepairOrder { DeviceCode = o }, H(s, 3, 1), H(s, 1, 0));
        // Posted with a UserLevel header of "Cj". r is an anonymous type, so "r with {…}" below
        // can copy it with one field changed.
        var r = new { ID = 9401, UserID = 9401, DeviceCode = o, SensorName = s, CreatPeople = "a", StartTime = $"{t.AddHours(-2):s}" }; var j = JsonContent.Create(r); j.Headers.Add("UserLevel", "Cj"); await app.Api("IOTPlatform/SaveControlRole?option=add", j);
        // The unknown code "B4-?" gives '0001', and the Lon update shows 120.5.
        Matches("0001.*'value':2.*120.5.*'value':2", await A("UpdateStationAttribute", new { DeviceCode = "B4-?" }) + await A("UpdateStationAttribute", new { DeviceCode = o, Fields = new { Lon = "120.5" } })
            + await A("GetDeviceCheckedList", r) + await app.Api("IOTPlatform/DeviceControlList?accountTypes=B4-O&pageIndex=1&pageSize=9"));
        await A("SaveControlRole", r with { CreatPeople = "" }); Matches("'count':1.*'a'", await app.Api("IOTPlatform/GetControlList?typeName=B4-T") + await app.Api("IOTPlatform/GetControlRole?UserID=9401"));
        Matches("'B4-O':1.*Count':2", await A("GetDeviceAuthTotal?IsUser=true&UserId=9401") + await A("GetRemoteOperationLog", r));
        // Energy 25 matches the rises of 累计电量 (0→20) and 2累计电量 (0→5), and 2.5 matches 25 divided
        // by the 10 of flow.
        Matches("Energy':25,'thisUnit':2.5.*B4-T.*偏高", await A("GetDeviceOperationalAnalysis?deviceType=B4&deviceCode=B4-O") + await A("GetDeviceOperationMonitor?deviceCode=B4-O&deviceType=B4-O&versionId=0"));
        // The status reads 1 three hours ago and 0 one hour ago, matching 2 hours, or 120 minutes.
        Matches("Hours':2,'startCount':1,'alarmCount':1.*Minutes':120", await A("GetDeviceOperatingCondition?deviceCode=B4-O&deviceType=B4") + await A("GetPumpLogList", r));
        Matches("运行状态.*lastValue':1", await A("GetTriggerIndicator?deviceType=B4-O") + await A("GetTiggerLog", new { DeviceType = o, r.StartTime }));
        // The expected 2 repairs match the 维修 entry plus the repair order.
        Matches("alarmCount':1,'repairCount':2,'maintainCount':1.*维修.*保养", await A("GetFaultRepairMaintenance?deviceCode=B4-O") + await A("GetDeviceLifeCycleList?deviceCode=B4-O"));
        // Reading the notice as user 1 must make its readCount 1.
        await A($"GetNoticeInfo?id={n.ID}&userId=1"); Contains("readCount':1", await A("GetNoticeList"));
        await A("SetUserMenuList", new { UserId = 9401, Menus = "c" }); Contains("'menus':'c'", await A("GetUserMenuList?userId=9401"));
    }
}
