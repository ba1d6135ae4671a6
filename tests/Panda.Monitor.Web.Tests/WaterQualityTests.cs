namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class WaterQualityTests
{
    private readonly AppFixture _app;
    public WaterQualityTests(AppFixture app) => _app = app;

    private async Task<string> Call(string url, object body = null)
    {
        var c = _app.CreateClient();
        var r = body == null ? await c.GetAsync("/api/WaterQuality/" + url) : await c.PostAsJsonAsync("/api/WaterQuality/" + url, body);
        return await r.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    }

    [Fact]
    public async Task SchemesStandardsTemplatesAndParams()
    {
        Assert.Equal("新增成功", await Call("EditReportScheme", new { Name = "B8s", UseScope = "B8u" }));
        var id = JsonDocument.Parse(await Call("GetRecordSchemes?UseScope=B8u")).RootElement[0].GetProperty("id").GetInt32();
        Assert.Equal("修改成功", await Call("EditReportScheme", new { ID = id, Name = "B8s2", UseScope = "B8u" }));
        Assert.Contains($"\"id\":{id},\"name\":\"B8s2\"", await Call("GetRecordSchemes?schemeName=B8s"));
        Assert.Contains("\"name\":\"pH\",\"unit\":null,\"min\":6.5,\"max\":8.5", await Call("GetWaterStandard"));
        _app.Seed(new ReportTemplate { Name = "B8t", SchemeID = id, AssignmentType = "方案录入" }, new ReportTemplate { Name = "B8t", SchemeID = id, AssignmentType = "x" });
        Assert.Matches($$"""^\[{"id":\d+,"name":"B8t","schemeID":{{id}},"assignmentType":"方案录入"}]$""", await Call($"GetReportTemplates?schemeId={id}"));
        foreach (var v in new[] { "1", "2" })
            await Call("EditchemeTemplateParam", new { SchemeID = id, Settings = new[] { new { Name = "t", Value = v } } });
        Assert.Matches($$"""^\[{"id":\d+,"schemeID":{{id}},"name":"t","value":"2"}]$""", await Call($"GetSchemeTemplateParam?schemeId={id}"));
    }

    [Fact]
    public async Task SamplesStatisticsReportsAndOnlineDevices()
    {
        var task = new { Business = "B8b", SamplePoint = "B8p", SampleTime = DateTime.Now.AddMinutes(-1), Items = new[] { new { Item = "pH", Value = 7.0 }, new { Item = "pH", Value = 9.0 } } };
        await Call("EditSampleRecord", task);
        var id = JsonDocument.Parse(await Call("GetSampleRecord", new { SamplePoint = "B8p" })).RootElement.GetProperty("list")[0].GetProperty("id").GetInt32();
        Assert.EndsWith("\"count\":2,\"over\":1,\"passRate\":0.5}", await Call("GetSampleResultStatic?bussinessQuery=B8b"));
        Assert.EndsWith("超标：pH", await Call("GetWaterSimblyResult?type=B8b"));
        foreach (var r in new[] { "GreateWaterTestedReport", "GreateWaterTesteFormat", "GreateWaterAppx", "GreateWaterReport" })
            foreach (var pdf in new[] { true, false })
                Assert.Equal(pdf ? "%P" : "PK", File.ReadAllText("wwwroot" + await Call($"{r}?recordID={id}&isPdf={pdf}"))[..2]);
        await Call("EditSampleRecord", new { ID = id, task.Business, task.SamplePoint, task.SampleTime, Items = new[] { new { Item = "pH", Value = 8.0 } } });
        Assert.EndsWith("\"count\":1,\"over\":0,\"passRate\":1}", await Call("GetSampleResultStatic?bussinessQuery=B8b"));
        await Call($"DelSampleRecord?id={id}");
        Assert.Contains("\"totalCount\":0", await Call("GetSampleRecord", new { SamplePoint = "B8p" }));
        for (var i = 1; i <= 3; i++)
            _app.Seed(new PandaDevice { Code = $"B8-Q{i}", DeviceType = "B8q" }, new DeviceSensor { DeviceCode = $"B8-Q{i}", Name = "pH", Value = i == 2 ? 9 : 7, Time = DateTime.Now.AddHours(i == 3 ? -2 : 0) });
        Assert.Equal("{\"total\":3,\"pass\":1,\"fail\":1,\"offline\":1}", await Call("GetWaterTestStaic?deviceType=B8q&type=current"));
        Assert.Matches("\"totalCount\":1,\"list\":\\[{\"deviceCode\":\"B8-Q2\".*\"over\":\"pH\"", await Call("GetWaterTestPageList", new { DeviceType = "B8q", Status = "不合格" }));
    }
}
