/*
 * Covers water-quality report schemes, templates, sample records with their statistics and
 * generated files, and online-monitor pass rates. IDs are taken by splitting the response text on
 * ':' and ',', so each index depends on the field order in the response.
 */
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class WaterQualityTests(AppFixture app)
{
    Task<string> A(string u, object b = null) => app.Api("WaterQuality/" + u, b);

    [Fact]
    public async Task SchemesTemplatesSamplesStatisticsAndReports()
    {
        var a = await A("EditReportScheme", new { Name = "B8s", UseScope = "B8u" });
        // Index 1 is the value after the first colon, which is the first scheme's ID.
        var id = int.Parse((await A("GetRecordSchemes?UseScope=B8u")).Split(':', ',')[1]);
        Assert.Matches("^新增成功修改成功.+'B8s2'", a + await A("EditReportScheme", new { ID = id, Name = "B8s2" }) + await A("GetRecordSchemes?schemeName=B8s"));
        app.Seed(new ReportTemplate { SchemeID = id, AssignmentType = "方案录入" }, new ReportTemplate { SchemeID = id });
        Assert.Matches("'pH','unit':null,'min':6.5.+}]\\[{[^}]+'方案录入'}]$", await A("GetWaterStandard") + await A($"GetReportTemplates?schemeId={id}"));
        // Saves twice, with 1 and then 2. Only 2 must remain afterwards.
        foreach (var v in "12")
            await A("EditchemeTemplateParam", new { SchemeID = id, Settings = new[] { new { Value = v } } });
        Assert.Matches("^\\[{[^}]+'2'}]$", await A($"GetSchemeTemplateParam?schemeId={id}"));

        // Two pH items, 7 and 9. The statistic below expects one over and a pass rate of 0.5.
        var task = new { ID = 0, Business = "B8b", SampleTime = DateTime.Now, Items = new[] { 7, 9 }.Select(v => new { Item = "pH", Value = v }) };
        await A("EditSampleRecord", task);
        id = int.Parse((await A("GetSampleRecord", task)).Split(':', ',')[8]);
        var s = "GetSampleResultStatic?bussinessQuery=B8b";
        Assert.Matches("'over':1,'passRate':0.5}.+B8b超标：pH$", await A(s) + await A("GetWaterSimblyResult?type=B8b"));
        // A token's last two characters are the expected file signature, and a trailing P selects
        // PDF. TestedReport%P calls GreateWaterTestedReport with isPdf true and expects %P; PK
        // tokens expect the zip-based Office header.
        foreach (var r in "TestedReport%P TesteFormatPK Appx%P ReportPK".Split())
            Assert.Equal(r[^2..], File.ReadAllText("wwwroot" + await A($"GreateWater{r[..^2]}?recordID={id}&isPdf={r.EndsWith('P')}"))[..2]);
        // Keeping only the pH 7 item clears the excess, so the statistic then reports 0 over and a
        // pass rate of 1.
        await A("EditSampleRecord", task with { ID = id, Items = task.Items.Take(1) });
        Assert.Matches("'over':0,'passRate':1}.+\\[]}$", await A(s) + await A($"DelSampleRecord?id={id}") + await A("GetSampleRecord", task));
        // Values are 7, 9 and 11. i / 3 is 0 for 1 and 2 and 1 for 3, so B8-Q3's reading is a day
        // old. That yields one pass, one fail and one offline.
        for (var i = 1; i < 4; i++)
            app.Seed(new PandaDevice { Code = $"B8-Q{i}", DeviceType = "B8q" }, new DeviceSensor { DeviceCode = $"B8-Q{i}", Name = "pH", Value = 5 + 2 * i, Time = DateTime.Now.AddDays(-i / 3) });
        Assert.EndsWith("'pass':1,'fail':1,'offline':1}", await A("GetWaterTestStaic?deviceType=B8q"));
    }
}
