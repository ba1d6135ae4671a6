namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class WaterQualityTests(AppFixture app)
{
    Task<string> A(string u, object b = null) => app.Api("WaterQuality/" + u, b);

    [Fact]
    public async Task SchemesTemplatesSamplesStatisticsAndReports()
    {
        var add = await A("EditReportScheme", new { Name = "B8s", UseScope = "B8u" });
        var id = int.Parse((await A("GetRecordSchemes?UseScope=B8u")).Split(':', ',')[1]);
        Assert.Equal("新增成功修改成功", add + await A("EditReportScheme", new { ID = id, Name = "B8s2" }));
        Assert.Contains($"{id},'name':'B8s2'", await A("GetRecordSchemes?schemeName=B8s"));
        Assert.Contains("'pH','unit':null,'min':6.5", await A("GetWaterStandard"));
        app.Seed(new ReportTemplate { SchemeID = id, AssignmentType = "方案录入" }, new ReportTemplate { SchemeID = id });
        Assert.Matches("^\\[{[^}]+'方案录入'}]$", await A($"GetReportTemplates?schemeId={id}"));
        foreach (var v in "12")
            await A("EditchemeTemplateParam", new { SchemeID = id, Settings = new[] { new { Value = v } } });
        Assert.Matches("^\\[{[^}]+'2'}]$", await A($"GetSchemeTemplateParam?schemeId={id}"));

        var task = new { ID = 0, Business = "B8b", SampleTime = DateTime.Now, Items = new[] { new { Item = "pH", Value = 7 }, new { Item = "pH", Value = 9 } } };
        await A("EditSampleRecord", task);
        id = int.Parse((await A("GetSampleRecord", task)).Split(':', ',')[8]);
        var s = "GetSampleResultStatic?bussinessQuery=B8b";
        Assert.EndsWith("'over':1,'passRate':0.5}", await A(s));
        Assert.EndsWith("超标：pH", await A("GetWaterSimblyResult?type=B8b"));
        foreach (var r in "TestedReport TesteFormat Appx Report".Split())
            foreach (var p in "%P PK".Split())
                Assert.Equal(p, File.ReadAllText("wwwroot" + await A($"GreateWater{r}?recordID={id}&isPdf={p == "%P"}"))[..2]);
        await A("EditSampleRecord", task with { ID = id, Items = [new { Item = "pH", Value = 8 }] });
        Assert.EndsWith("'over':0,'passRate':1}", await A(s));
        await A($"DelSampleRecord?id={id}");
        Assert.Contains("'totalCount':0", await A("GetSampleRecord", task));
        for (var i = 1; i < 4; i++)
            app.Seed(new PandaDevice { Code = $"B8-Q{i}", DeviceType = "B8q" }, new DeviceSensor { DeviceCode = $"B8-Q{i}", Name = "pH", Value = 5 + 2 * i, Time = DateTime.Now.AddDays(-i / 3) });
        Assert.EndsWith("'pass':1,'fail':1,'offline':1}", await A("GetWaterTestStaic?deviceType=B8q"));
    }
}
