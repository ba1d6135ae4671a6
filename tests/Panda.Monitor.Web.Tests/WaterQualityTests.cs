namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class WaterQualityTests
{
    private readonly AppFixture _app;
    public WaterQualityTests(AppFixture app) => _app = app;

    private async Task<JsonElement> Get(string url) => await AppFixture.Json(await _app.CreateClient().GetAsync("/api/WaterQuality/" + url));
    private async Task<string> Text(string url) => await (await _app.CreateClient().GetAsync("/api/WaterQuality/" + url)).EnsureSuccessStatusCode().Content.ReadAsStringAsync();
    private async Task<string> Post(string url, object body) { var r = await _app.CreateClient().PostAsJsonAsync("/api/WaterQuality/" + url, body); var s = await r.Content.ReadAsStringAsync(); Assert.True(r.IsSuccessStatusCode, s); return s; }

    [Fact]
    public async Task SchemesStandardsTemplatesAndParams()
    {
        Assert.Equal("新增成功", await Post("EditReportScheme", new { Name = "B8-方案", UseScope = "B8-厂" }));
        var id = (await Get("GetRecordSchemes?UseScope=B8-厂"))[0].GetProperty("id").GetInt32();
        Assert.Equal("修改成功", await Post("EditReportScheme", new { ID = id, Name = "B8-方案2", UseScope = "B8-厂" }));
        Assert.Equal("B8-方案2", (await Get("GetRecordSchemes?schemeName=B8"))[0].GetProperty("name").GetString());
        Assert.Contains((await Get("GetWaterStandard")).EnumerateArray(), s => s.GetProperty("name").GetString() == "pH" && s.GetProperty("max").GetDouble() == 8.5);
        _app.Seed(new ReportTemplate { Name = "B8-模板", SchemeID = id, AssignmentType = "方案录入" }, new ReportTemplate { Name = "B8-模板", SchemeID = id, AssignmentType = "其他" });
        Assert.Equal(1, (await Get($"GetReportTemplates?schemeId={id}")).GetArrayLength());
        foreach (var v in new[] { "1", "2" })
            await Post("EditchemeTemplateParam", new { SchemeID = id, Settings = new[] { new { Name = "标题", Value = v } } });
        Assert.Equal("2", (await Get($"GetSchemeTemplateParam?schemeId={id}")).EnumerateArray().Single().GetProperty("value").GetString());
    }

    [Fact]
    public async Task SamplesStatisticsReportsAndOnlineDevices()
    {
        var task = new { Business = "B8-出厂水", SamplePoint = "B8-一厂", SampleTime = DateTime.Now.AddMinutes(-1), Items = new[] { new { Item = "浑浊度", Value = 0.5 }, new { Item = "pH", Value = 9.0 } } };
        await Post("EditSampleRecord", task);
        var id = JsonDocument.Parse(await Post("GetSampleRecord", new { SamplePoint = "B8-一厂" })).RootElement.GetProperty("list")[0].GetProperty("id").GetInt32();
        var st = await Get("GetSampleResultStatic?bussinessQuery=B8-出厂水");
        Assert.Equal("2,1,0.5", $"{st.GetProperty("count")},{st.GetProperty("over")},{st.GetProperty("passRate")}");
        Assert.EndsWith("超标：pH", await Text("GetWaterSimblyResult?type=B8-出厂水"));
        foreach (var r in new[] { "GreateWaterTestedReport", "GreateWaterTesteFormat", "GreateWaterAppx", "GreateWaterReport" })
            foreach (var pdf in new[] { true, false })
            {
                var bytes = File.ReadAllBytes("wwwroot" + await Text($"{r}?recordID={id}&isPdf={pdf}"));
                Assert.Equal(pdf ? "%PDF" : "PK\u0003\u0004", System.Text.Encoding.ASCII.GetString(bytes, 0, 4));
            }
        await Post("EditSampleRecord", new { ID = id, task.Business, task.SamplePoint, task.SampleTime, Items = new[] { new { Item = "余氯", Value = 1.0 } } });
        Assert.Equal("余氯", JsonDocument.Parse(await Post("GetSampleRecord", new { SamplePoint = "B8-一厂" })).RootElement.GetProperty("list")[0].GetProperty("items")[0].GetProperty("item").GetString());
        await Text($"DelSampleRecord?id={id}");
        Assert.Equal(0, _app.Query(db => db.TestResult.Count(r => r.TestTaskInfoID == id)));

        DeviceSensor S(string c, string n, double v, int min = 0) => new() { DeviceCode = c, Name = n, Value = v, Time = DateTime.Now.AddMinutes(-min) };
        _app.Seed(new PandaDevice { Code = "B8-Q1", DeviceType = "B8-水质" }, new PandaDevice { Code = "B8-Q2", DeviceType = "B8-水质" }, new PandaDevice { Code = "B8-Q3", DeviceType = "B8-水质" },
            S("B8-Q1", "浑浊度", 0.5), S("B8-Q2", "余氯", 0.1), S("B8-Q3", "余氯", 1, 120));
        var w = await Get("GetWaterTestStaic?deviceType=B8-水质&type=current");
        Assert.Equal("3,1,1,1", $"{w.GetProperty("total")},{w.GetProperty("pass")},{w.GetProperty("fail")},{w.GetProperty("offline")}");
        var p = JsonDocument.Parse(await Post("GetWaterTestPageList", new { DeviceType = "B8-水质", Status = "不合格" })).RootElement.GetProperty("list");
        Assert.Equal("B8-Q2:余氯", $"{p[0].GetProperty("deviceCode")}:{p[0].GetProperty("over")}");
    }
}
