using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class DeviceOperationTests(AppFixture app)
    {
        async Task<JsonElement> Api(string url, object body = null)
        {
            var m = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, "/api/" + url) { Content = body == null ? null : JsonContent.Create(body) };
            m.Headers.Add("UserLevel", "Cj");
            var s = await (await app.CreateClient().SendAsync(m)).Content.ReadAsStringAsync();
            return JsonDocument.Parse(s == "" ? "0" : s).RootElement;
        }
        static string P(JsonElement e, string path) { try { return P0(e, path); } catch { throw new Exception(e.ToString()); } }
        static string P0(JsonElement e, string path) => path.Split('.').Aggregate(e, (x, p) => int.TryParse(p, out var i) ? x[i] : x.GetProperty(p)).ToString();
        static SensorHistory H(string c, string n, DateTime t, double v) => new() { DeviceCode = c, SensorName = n, Time = t, Value = v };

        [Fact]
        public async Task ControlRightsGiveControllableDevicesRolesAndTotals()
        {
            app.Seed(new PandaDevice { Code = "B4-C1", Name = "泵1", DeviceType = "B4-泵房" }, new PandaDevice { Code = "B4-C2", DeviceType = "B4-泵房" },
                new DeviceIndicatorConfig { DeviceType = "B4-泵房", Name = "B4-频率", Type = "B4-调频", IsControl = true },
                new DeviceSensor { DeviceCode = "B4-C1", Name = "B4-频率", Value = 45 }, new DeviceAccessUser { GroupID = 9402, UserID = 9401 });
            await Api("IOTPlatform/SaveControlRole?option=add", new { GroupID = 9402, DeviceCode = "B4-C1", SensorName = "B4-频率", CreatPeople = "a" });
            Assert.Equal("编辑操作人", P(await Api("IOTPlatform/SaveControlRole?option=edit", new { UserID = 1 }), "errMsg")[3..8]);
            var checkd = await Api("Device/GetDeviceCheckedList", new { UserID = 9401 });
            Assert.Equal("1 B4-C1 45", $"{P(checkd, "totalCount")} {P(checkd, "list.0.code")} {P(checkd, "list.0.sensors.0.value")}");
            var all = await Api("IOTPlatform/DeviceControlList?accountTypes=B4-泵房&pageIndex=1&pageSize=1");
            Assert.Equal("2 B4-频率", $"{P(all, "totalCount")} {P(all, "list.0.sensors.0.name")}");
            Assert.Equal("1", P(await Api("IOTPlatform/GetControlList?typeName=B4-调"), "0.count"));
            var role = await Api("IOTPlatform/GetControlRole?RoleID=9402");
            Assert.Equal("泵1", P(role, "0.deviceName"));
            await Api("Device/SaveControlRole", new { ID = role[0].GetProperty("id").GetInt32(), GroupID = 9402, DeviceCode = "B4-C2", EditPeople = "b" });
            Assert.Equal("1 1", $"{P(await Api("Device/GetDeviceAuthTotal?IsUser=true&UserId=9401"), "types.B4-泵房")} {P(await Api("Device/GetRemoteOperationLog", new { DeviceCode = "B4-C2" }), "totalCount")}");
        }

        [Fact]
        public async Task OperationPagesComputeSupplyStatesAndRuns()
        {
            var m = DateTime.Today.AddDays(1 - DateTime.Today.Day); var n = DateTime.Now;
            app.Seed(H("B4-O", "出水累计流量", m.AddMonths(-1), 10), H("B4-O", "出水累计流量", m.AddDays(-1), 40), H("B4-O", "出水累计流量", m, 50),
                H("B4-O", "累计电量", m.AddDays(-1), 0), H("B4-O", "累计电量", m, 20), new PointAddressEntry { VersionID = 9401, DeviceType = "B4-O", SensorName = "压力" },
                new DeviceIndicatorConfig { DeviceType = "B4-O", Name = "压力", Type = "B4-P", MaxValue = 1 }, new DeviceSensor { DeviceCode = "B4-O", Name = "压力", Value = 2 },
                new DeviceSensor { DeviceCode = "B4-R", Name = "1#泵运行状态" }, new AlarmRecord { DeviceCode = "B4-R", SensorName = "1#泵运行状态", AlarmTime = n },
                H("B4-R", "1#泵运行状态", n.AddHours(-5), 1), H("B4-R", "1#泵运行状态", n.AddHours(-3), 0), H("B4-R", "1#泵运行状态", n.AddHours(-2), 1), H("B4-R", "1#泵运行状态", n.AddHours(-1), 0));
            var a = await Api("Device/GetDeviceOperationalAnalysis?deviceType=B4&deviceCode=B4-O");
            Assert.Equal("10 20 2 30", $"{P(a, "thisSupply")} {P(a, "thisEnergy")} {P(a, "thisUnit")} {P(a, "lastSupply")}");
            var o = await Api("Device/GetDeviceOperationMonitor?deviceCode=B4-O&deviceType=B4-O&versionId=9401");
            Assert.Equal("B4-P 偏高", $"{P(o, "0.type")} {P(o, "0.sensors.0.state")}");
            var c = await Api("Device/GetDeviceOperatingCondition?deviceCode=B4-R&deviceType=B4");
            Assert.Equal("3 2 1", $"{Math.Round(c[0].GetProperty("runHours").GetDouble())} {P(c, "0.startCount")} {P(c, "0.alarmCount")}");
            var p = await Api("Device/GetPumpLogList", new { DeviceCode = "B4-R" });
            Assert.Equal("2 60", $"{P(p, "totalCount")} {Math.Round(p.GetProperty("list")[0].GetProperty("runMinutes").GetDouble())}");
        }
    
        [Fact]
        public async Task FaultsLifeCycleAndLedgerUpdate()
        {
            DeviceLifeCycle E(string t, int d) => new() { DeviceCode = "B4-F", Type = t, Time = new DateTime(2026, 1, d) };
            app.Seed(new PandaDevice { Code = "B4-F" }, E("安装", 1), E("维修", 3), E("保养", 5), E("维修", 9), new AlarmRecord { DeviceCode = "B4-F", AlarmTime = new DateTime(2026, 1, 4) });
            var f = await Api("Device/GetFaultRepairMaintenance?deviceCode=B4-F&startDate=2026-01-02&endDate=2026-01-06");
            Assert.Equal("1 1 1", $"{P(f, "alarmCount")} {P(f, "repairCount")} {P(f, "maintainCount")}");
            Assert.Equal("维修,保养,维修,安装", string.Join(",", (await Api("Device/GetDeviceLifeCycleList?deviceCode=B4-F")).EnumerateArray().Select(e => P(e, "type"))));
            Assert.Equal("0000", P(await Api("Device/UpdateStationAttribute", new { DeviceCode = "B4-F", Fields = new { Address = "东路", Lon = "120.5" } }), "statusCode"));
            Assert.Equal("东路 120.5", app.Query(db => db.PandaDevice.Where(d => d.Code == "B4-F").Select(d => d.Address + " " + d.Lon).First()));
            Assert.Equal("0001", P(await Api("Device/UpdateStationAttribute", new { DeviceCode = "B4-无" }), "statusCode"));
        }

        [Fact]
        public async Task NoticeReadsCountOncePerUserAndMenusSaveWhole()
        {
            var n = new NoticeModel { Title = "B4-公告", Time = DateTime.Now };
            app.Seed(n);
            foreach (var u in new[] { 1, 2, 1 }) await Api($"Device/GetNoticeInfo?id={n.ID}&userId={u}");
            Assert.Equal("2", P((await Api("Device/GetNoticeList")).EnumerateArray().First(e => P(e, "id") == $"{n.ID}"), "readCount"));
            foreach (var m in new[] { "a,b", "c" }) await Api("Device/SetUserMenuList", new { UserId = 9401, Menus = m });
            Assert.Equal("c", P(await Api("Device/GetUserMenuList?userId=9401"), "menus"));
        }

        [Fact]
        public async Task TriggerLogListsEachValueChange()
        {
            var t = DateTime.Now.AddHours(-4);
            app.Seed(new PandaDevice { Code = "B4-T", DeviceType = "B4-触发" }, new DeviceIndicatorConfig { DeviceType = "B4-触发", Name = "门磁", Type = "状态" },
                H("B4-T", "门磁", t, 0), H("B4-T", "门磁", t.AddHours(1), 0), H("B4-T", "门磁", t.AddHours(2), 1), H("B4-T", "门磁", t.AddHours(3), 0));
            Assert.Equal("门磁", P(await Api("Device/GetTriggerIndicator?deviceType=B4-触发"), "0.name"));
            var l = await Api("Device/GetTiggerLog", new { DeviceType = "B4-触发" });
            Assert.Equal("2 0 1", $"{P(l, "totalCount")} {P(l, "list.0.value")} {P(l, "list.0.lastValue")}");
        }
    }
}
