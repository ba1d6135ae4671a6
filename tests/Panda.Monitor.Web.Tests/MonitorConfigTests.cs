using System.Linq;
using System.Net.Http.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
    [Collection("app")]
    public class MonitorConfigTests
    {
        private readonly AppFixture _app;
        public MonitorConfigTests(AppFixture app) => _app = app;
        private async Task<System.Text.Json.JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync(url));
        private async Task Do(string url) => Assert.True((await _app.CreateClient().GetAsync(url)).IsSuccessStatusCode);
        private static string[] Names(System.Text.Json.JsonElement e, string p = "name") => e.EnumerateArray().Select(x => x.GetProperty(p).GetString()).ToArray();

        [Fact]
        public async Task MonitorConfUsesUsersOwnRowsElseCommonAndDeletesByField()
        {
            _app.Seed(new DeviceMonitorConfig { DeviceType = "B1-T", Theme = "a", SensorName = "x" }, new DeviceMonitorConfig { DeviceType = "B1-T", Theme = "a", SensorName = "y", IsShow = false },
                new DeviceMonitorConfig { DeviceType = "B1-T", Theme = "a", User = "u", SensorName = "z" }, new DeviceMonitorConfig { DeviceType = "B1-T", Theme = "b", SensorName = "w" });
            Assert.Equal(new[] { "x", "y" }, Names(await Get("/api/MonitorConfig/GetMonitorConf?deviceType=B1-T&theme=a"), "sensorName"));
            Assert.Equal(new[] { "x" }, Names(await Get("/api/MonitorConfig/GetMonitorConf?deviceType=B1-T&theme=a&user=v&showAll=false"), "sensorName"));
            Assert.Equal(new[] { "z" }, Names(await Get("/api/MonitorConfig/GetMonitorConf?deviceType=B1-T&theme=a&user=u"), "sensorName"));
            await Do("/api/MonitorConfig/DeleteMonitorConf?deviceType=B1-T&type=user&condition=u");
            Assert.Equal(new[] { "a", "b" }, (await Get("/api/MonitorConfig/GetThemeConfigList?deviceType=B1-T")).EnumerateArray().Select(x => x.GetString()).OrderBy(x => x));
            Assert.Equal(3, _app.Query(db => db.DeviceMonitorConfig.Count(c => c.DeviceType == "B1-T")));
        }
    }
}
