/*
 * Seeds devices B3-R1 and PLT-1 of type B3-泵 with version 93, P readings around 5 Jan 2026, 累计
 * readings on 6 Jan, run readings yesterday, and a day stat. It then checks reports, curves,
 * export, comparison, history edits, corrections and statistics. One call turns IsInfluxdbApi on
 * in the shared configuration to read PLT-1 from the platform and clears it again in finally, so
 * other tests in the shared fixture see it off.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceHistoryTests(AppFixture app)
{
    const string R = "B3-R1";

    static SensorHistory H(string s, string t, double v) => new() { DeviceCode = R, SensorName = s, Time = DateTime.Parse(t), Value = v };

    [Fact]
    public async Task ReportsCurvesAndStatsComeFromHistory()
    {
        // Y is yesterday in the current culture's short date format, which DateTime.Parse in H
        // reads back in the same culture.
        string D = "2026-01-05 ", T = "B3-泵", F = "累计", Day = "2026-01-06", Y = $"{DateTime.Today.AddDays(-1):d} ";
        PandaDevice P(string c) => new() { Code = c, DeviceType = T, VersionID = 93 };
        app.Seed(P(R), P("PLT-1"), new DeviceIndicatorConfig { DeviceType = T, Name = "P", MaxValue = 4 },
            new PointAddressEntry { VersionID = 93, SensorName = "P" }, new DeviceSensor { DeviceCode = "PLT-1", Name = "P", Value = 9, Time = DateTime.Now },
            H("P", D + "10:05", 1), H(F, D + "10:05", 7), H("P", D + "10:35", 3), H("P", D + "11:10", 5), H("P", "2026-01-04", 1),
            H(F, Day, 100), H(F, Day + " 02:00", 200), H("run", Y, 1), H("run", Y + "02:00", 0), new DeviceDayStat { DeviceCode = R, SensorName = F, Day = new(2026, 1, 20), Value = 10 });
        // The 10:00–12:00 window on 5 Jan holds P at 10:05 (1), 10:35 (3) and 11:10 (5), and 累计 7
        // at 10:05.
        var q = new { accountName = T, dateFrom = D + "10:00", dateTo = D + "12:00" };
        // 5 is B3-R1's last P in the window, and 9 is PLT-1's live value.
        Assert.Matches("'P':5}.*'P':9}", await app.Api("Device/EquipmentDataReports", new { querys = new[] { q } }));
        Assert.Contains("{'P':2}", await app.Api("Device/EquipmentDataReportByBack", q));
        Assert.Contains(":10.2", await app.Api("Device/EquipmentDataReportV2", q));
        var log = new { DeviceCode = R };
        Assert.Contains("'totalCount':8", await app.Api("Device/GetRunLogHistory", log));
        // The reply is a path under wwwroot.
        Assert.True(File.Exists("wwwroot" + await app.Api("Device/ExportDeviceHistoryInfo", log)));
        var b = new { acrossTables = new[] { new { accountName = T, deviceCode = R, sensorNames = new[] { "P" } } }, q.dateFrom, q.dateTo, algorithmName = "max", algorithmValue = "60", isFill = true, isBoxPlots = true };
        // The first entry, 3, is the larger of the 10:05 and 10:35 readings; the later 5s follow
        // the 11:10 reading.
        Assert.Contains("[3,5,5,5,5]", await app.Api("Device/GetSensorsDataForStation", b));
        Assert.Contains("'value':3}]", await app.Api("Device/GetSensorsCleanDataForStation", b));
        var c = Panda.Common.ConfigHelper.Configuration;
        c["IsInfluxdbApi"] = "true";
        // dateFrom and dateTo are both midnight, so the platform gives one point: base 0.2 plus
        // hour 0.
        try { Assert.Contains("'value':0.2}", await app.Api("Device/GetSensorsDataForStation", new { acrossTables = new[] { new { deviceCode = "PLT-1", sensorNames = new[] { "出水压力" } } }, dateFrom = D, dateTo = D })); }
        finally { c["IsInfluxdbApi"] = null; }
        Assert.Contains("'difference':2", await app.Api($"Device/GetSensorDataCompare?deviceType={T}&sensorName=P&largeTime={D}&smallTime=2026-01-04"));
        // Changes the 02:00 record of 6 Jan from 200 to 250.
        await app.Api("Device/UpdateHisRecord", new { DeviceCode = R, SensorName = F, Records = new[] { new { time = Day + "T02:00:00", value = 250 } } });
        var s = $"Device/UpdateStatByIot?userID=u&deviceCode={R}&startTime={Day}&endTime=";
        // An end time before the start gives a reply containing '0001' instead of an HTTP failure.
        Assert.Contains("'0001'", await app.Api(s + D));
        await app.Api(s + Day);
        await app.Api("Device/CorrectStatRecord", new { DeviceCode = R, SensorName = F, StartTime = Day, EndTime = Day, Value = 90 });
        // The correction records show the 90 correction and the 200→250 edit made above.
        Assert.Matches("150,'newValue':90.*'oldValue':null.*200,'newValue':250", await app.Api($"Device/GetErrorCorrectionRecords?code={R}"));
        Assert.Matches("'total':50.*'2026-01','value':50", await app.Api($"Device/GetIndexStat?BussinessIndicator={F}&dType={T}&staticType=device&startTime={Day}&dateType=month"));
        // run is 1 at yesterday's midnight and 0 at 02:00, which matches the expected 2.
        Assert.Contains("'value':2}", await app.Api($"Device/GetRunHourDataReport?accountName={T}&code={R}&name=run&type=week"));
    }
}
