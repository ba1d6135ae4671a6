/*
 * Seeds devices, sensor readings, alarms, an indicator limit and sensor history once, then checks
 * several Device endpoints against that single seed. It covers the tree and real-time lists,
 * per-sensor limit checks, online statistics, the state report and its Excel export, and sensor
 * status durations.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceRealTimeTests(AppFixture app)
{
    [Fact]
    public async Task TreeListStationStatReportAndStatus()
    {
        var now = DateTime.Now;
        // B2-A reads 0.5 now, above the 0.4 limit, and has an alarm with no end time. B2-B's
        // reading is two hours old and its alarm has an end time. For the two B2-T1 devices, the
        // statistic below therefore expects one online, one offline and one alarm.
        app.Seed(new PandaDevice { Code = "B2-A", DeviceType = "B2-T1", BelongArea = "E" }, new PandaDevice { Code = "B2-B", DeviceType = "B2-T1", ParentCode = "B2-A" },
            new PandaDevice { Code = "B2-C", DeviceType = "B2-T2" }, new DeviceSensor { DeviceCode = "B2-A", Name = "p", Value = 0.5, Time = now },
            new DeviceSensor { DeviceCode = "B2-B", Name = "p", Value = 0.3, Time = now.AddHours(-2) }, new AlarmRecord { DeviceCode = "B2-A" }, new AlarmRecord { DeviceCode = "B2-B", EndTime = now },
            new DeviceIndicatorConfig { DeviceType = "B2-T1", Name = "p", MaxValue = 0.4 }, new SensorHistory { DeviceCode = "B2-C", SensorName = "r", Value = 1, Time = new(2026, 1, 1) },
            new SensorHistory { DeviceCode = "B2-C", SensorName = "r", Value = 0, Time = new(2026, 1, 1, 0, 10, 0) }, new SensorHistory { DeviceCode = "B2-C", SensorName = "r", Value = 1, Time = new(2026, 1, 1, 0, 30, 0) });
        // The pattern needs B2-C first, then B2-B's node before its parent B2-A's in the returned
        // text.
        Assert.Matches("C'.*'code':'B2-B.*'code':'B2-A", await app.Api("Device/DeviceTree", new { DeviceTypes = "B2-T2,B2-T1" }));
        Assert.Matches("'code':'B2-B.*'code':'B2-A", await app.Api("Device/DeviceRealInfo", new { accountFieldParams = new[] { new { accountName = "B2-T1" } }, orderField = "p" }));
        Assert.Contains("'maxValue':0.4,'isOver':true", await app.Api("Device/GetAllSensorRealTime?deviceType=B2-T1&deviceCode=B2-A"));
        Assert.Contains("'B2-T1','total':2,'onLine':1,'offLine':1,'alarm':1", await app.Api("Device/GetDeviceOnLineStat?deviceTypes=B2-T1"));
        Assert.Contains("'totalCount':1", await app.Api("Device/GetDeviceStateReport", new { deviceType = "B2-T1", belongArea = "E" }));
        // The export is filtered to online devices and sorted by code descending, so its first
        // row's p column holds B2-A's 0.5 reading.
        var x = await app.CreateClient().GetByteArrayAsync("/api/Device/ExportDeviceStateReport?deviceType=B2-T1&fields=p&isAll=true&onlineState=1&sortFieldsAndDirection=code desc");
        Assert.Equal(0.5, ((dynamic)MiniExcelLibs.MiniExcel.Query(new MemoryStream(x), true).First()).p);
        // History for r goes 1 at 00:00, 0 at 00:10 and 1 at 00:30. The pattern expects the last
        // entry to have status 1 and duration 10, matching midnight to 00:10, after an entry with
        // duration 0.
        Assert.Matches("'duration':0},{[^}]*'status':1[^}]*'duration':10}]", await app.Api("Device/GetDeviceSensorStatus?deviceType=B2-T2&sensorName=r&dateFrom=2026-01-01&direction=desc&startStatus=1"));
    }
}
