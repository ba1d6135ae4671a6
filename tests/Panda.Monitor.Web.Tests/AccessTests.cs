using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using MiniExcelLibs;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class AccessTests(AppFixture app)
    {
        Task<JsonElement> Get(string url, object body = null) => MonitorConfigTests.Call(app, url, body);
        async Task<string> Pairs(string url) => string.Join(",", (await Get(url)).EnumerateArray().Select(x => $"{x.GetProperty("name")}:{x.GetProperty("count")}").Order());
        static PandaDevice D(string code, string type = "B1-AT") => new() { Code = code, DeviceType = type };
        int U(string account) => app.Query(db => db.PandaUser.Single(u => u.Account == account).ID);

        [Fact]
        public async Task AccessGroupGrantsStatisticsExportImportAndDelete()
        {
            app.Seed(new PandaUser { Account = "b1u1", Name = "甲", DeptName = "B1-d1" }, new PandaUser { Account = "b1u2", Name = "乙", DeptName = "B1-d2" },
                D("B1-A1"), D("B1-A2"), D("B1-A3", "B1-AU"), D("B1-A4"), new DeviceSensor { DeviceCode = "B1-A1", Time = DateTime.Now });
            int u1 = U("b1u1"), id = (await Get("DeviceAccess/SaveAccessInfo?userID=9201", new { Name = "B1-G", UserIDs = new[] { u1, U("b1u2") }, DeviceCodes = new[] { "B1-A1", "B1-A2", "B1-A3" } })).GetInt32();
            var g = $"DeviceAccess/GetGroupsInfo?groupName=B1-G&userAccess=false&pageIndex=1&pageSize=9&loginUserId=";
            Assert.Equal("1,0", $"{(await Get(g + "9201")).GetProperty("totalCount")},{(await Get(g + "9202")).GetProperty("totalCount")}");
            var all = await Get($"DeviceAccess/GetGroupDevicesInfo?groupID={id}&state=在线&pageIndex=1&pageSize=9");
            Assert.Equal("1,2,B1-A1", $"{all.GetProperty("onlineCount")},{all.GetProperty("offlineCount")},{all.GetProperty("devices").GetProperty("list")[0].GetProperty("code")}");
            Assert.Equal("甲", (await Get("DeviceAccess/GetDeviceAllUsers?deviceCode=B1-A1&deptName=B1-d1&pageIndex=1&pageSize=9")).GetProperty("list")[0].GetProperty("name").ToString());
            Assert.Equal(2, (await Get($"DeviceAccess/GetGroupUsersInfo?groupID={id}&pageIndex=1&pageSize=9")).GetProperty("totalCount").GetInt32());
            Assert.Equal(2, (await Get($"DeviceAccess/GetUserAllDevices?userID={u1}&deviceType=B1-AT&pageIndex=1&pageSize=9")).GetProperty("totalCount").GetInt32());
            Assert.Equal("B1-d1:1,B1-d2:1", await Pairs("DeviceAccess/GetAccessStatistic?groupKey=B1-A1&groupType=设备&statisticType=用户"));
            Assert.Equal("B1-AT:2,B1-AU:1", await Pairs($"DeviceAccess/GetAccessStatistic?groupKey={u1}&groupType=用户&statisticType=设备"));
            Assert.Equal(500, (int)(await app.CreateClient().GetAsync("/api/DeviceAccess/GetAccessStatistic?groupKey=1&groupType=用户&statisticType=用户")).StatusCode);
            Assert.Equal("B1-AT:2", await Pairs($"DeviceAccess/GetDeiceTypeStatistic?groupID={id}&deviceType=B1-AT"));
            var xlsx = await app.CreateClient().GetByteArrayAsync($"/api/DeviceAccess/ExportAccessDeviceList?groupID={id}&state=离线");
            Assert.Equal("B1-A2,B1-A3", string.Join(",", new MemoryStream(xlsx).Query(true).Select(r => ((IDictionary<string, object>)r)["设备编码"])));
            var up = new MemoryStream();
            up.SaveAs(new[] { new { Code = "B1-A4" }, new { Code = "B1-A1" }, new { Code = "B1-ZZ" } });
            var form = new MultipartFormDataContent { { new ByteArrayContent(up.ToArray()), "file", "a.xlsx" } };
            Assert.Equal("成功导入1个设备；未知设备编码：B1-ZZ", await (await app.CreateClient().PostAsync($"/api/DeviceAccess/ImportAccessDevice?groupID={id}", form)).Content.ReadAsStringAsync());
            Assert.True((await Get($"DeviceAccess/DeleteGroup?groupID={id}&userID=9201")).GetBoolean());
            Assert.Equal(0, app.Query(db => db.DeviceAccessDevice.Count(d => d.GroupID == id)));
        }

        [Fact]
        public async Task GroupsRelateAndReadUsersAndDevices()
        {
            app.Seed(new GroupInfo { Name = "B1-GI" }, new PandaUser { Account = "b1u3", Name = "丙" }, D("B1-G1"), D("B1-G2", "B1-GT"));
            int id = app.Query(db => db.GroupInfo.Single(x => x.Name == "B1-GI").ID), u = U("b1u3");
            await Get("Group/GroupRelateUsers", new { GroupID = id, UserIDs = new[] { u } });
            await Get("Group/GroupRelateDevices", new { GroupID = id, DeviceCodes = new[] { "B1-X" } });
            await Get("Group/GroupRelateDevices", new { GroupID = id, DeviceCodes = new[] { "B1-G1", "B1-G2" } });
            Assert.Equal("B1-GI", (await Get($"Group/GetGroupsInfo?groupIDs={id}&groupName=GI")).GetProperty("list")[0].GetProperty("name").ToString());
            Assert.Equal("B1-AT,B1-GT", string.Join(",", (await Get($"Group/GetDeviceByGroup?groupsID={id}&getInfo=true"))[0].GetProperty("devices").EnumerateArray().Select(d => d.GetProperty("deviceType"))));
            Assert.Equal("丙", (await Get($"Group/GetUsersByGroup?groupIds={id}"))[0].GetProperty("users")[0].GetProperty("name").ToString());
            Assert.Equal("B1-G2", (await Get($"Group/GetDevicesByUser?userId={u}&deviceTypes=B1-GT,B1-Y"))[0].GetProperty("code").ToString());
            Assert.True((await Get($"Group/DeleteGroup?groupID={id}")).GetBoolean());
            Assert.Equal(0, app.Query(db => db.GroupInfoDevice.Count(d => d.GroupID == id)));
        }
    }
}