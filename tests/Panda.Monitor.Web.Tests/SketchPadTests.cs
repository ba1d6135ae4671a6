using System.Text;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class SketchPadTests
{
    private readonly AppFixture _app;
    private readonly HttpClient _c;

    public SketchPadTests(AppFixture app) => (_app, _c) = (app, app.CreateClient());

    private static MultipartFormDataContent Form(string part, string file, string text, params string[] fields)
    {
        var f = new MultipartFormDataContent { { new ByteArrayContent(Encoding.UTF8.GetBytes(text)), part, file } };
        for (var i = 0; i < fields.Length; i += 2) f.Add(new StringContent(fields[i + 1]), fields[i]);
        return f;
    }

    private async Task<JsonElement> Get(string url)
    {
        var j = await AppFixture.Json(await _c.GetAsync(url));
        return j.ValueKind == JsonValueKind.Object && j.TryGetProperty("list", out var l) ? l : j;
    }

    private async Task Call(string url, HttpContent form = null) => (form == null ? await _c.GetAsync(url) : await _c.PostAsync(url, form)).EnsureSuccessStatusCode();

    private static string S(JsonElement e, string p) => e.GetProperty(p).ToString();

    private async Task<MultipartFormDataContent> Zip(string url, string part) => new() { { new ByteArrayContent(await _c.GetByteArrayAsync(url)), part, "x.zip" } };

    [Fact]
    public async Task DrawingsAreSavedListedEditedCopiedExportedAndShowTheirPoints()
    {
        _app.Seed(new SketchPadType { Name = "B7-t" }, new PandaDevice { Code = "B7-S", Name = "B7site" }, new PandaDevice { Code = "B7-D", DeviceType = "B7-p" }, new IotDeviceTypeConfig { Name = "B7-p", Icon = "b7.png" });
        var type = _app.Query(db => db.SketchPadType.Single(t => t.Name == "B7-t").ID);
        var save = await _c.PostAsync("/SketchPad/SaveSketchPad", Form("File", "a.json", "{\"c\":\"B7-D\"}", "Name", "B7pad", "SiteCode", "B7-S", "Dimension", "2D", "TypeID", $"{type}"));
        Assert.Equal("添加成功", await save.Content.ReadAsStringAsync());
        var pad = (await Get("/SketchPad/List?siteInfo=B7si&pageSize=9"))[0];
        var (id, file) = (S(pad, "id"), S(pad, "fileName"));
        Assert.Equal("B7-t", S(pad, "typeName"));
        Assert.Equal("{\"c\":\"B7-D\"}", await _c.GetStringAsync($"/api/SketchPad/SketchContent?dimension=2D&siteCode=B7-S&fileName={file}"));
        await Call($"/SketchPad/Edit?id={id}&name=B7n");
        await Call($"/SketchPad/CaseTemplate?Id={id}");
        Assert.Equal("True,False", string.Join(",", (await Get("/api/SketchPad/SketchpadManageData?name=B7n")).EnumerateArray().Select(p => S(p, "isTemplate"))));
        var t = (await Get("/SketchPad/DeviceTypeName")).EnumerateArray().Single(t => S(t, "name") == "B7-p");
        Assert.Equal("b7.png1", S(t, "icon") + S(t, "count"));
        await Call("/SketchPad/Import", await Zip($"/SketchPad/Export?Ids={id}", "File"));
        var ids = _app.Query(db => db.SketchPad.Where(p => p.Name == "B7n").Select(p => p.ID).ToList());
        Assert.Equal(3, ids.Count);
        await Call($"/SketchPad/DeleteByID?ids={string.Join(",", ids)}");
        Assert.Equal(0, (await Get("/SketchPad/List?siteCode=B7-S")).GetArrayLength());
    }

    [Fact]
    public async Task TypesRecordsAndResourcesAreStoredAndReadBack()
    {
        (await _c.PostAsJsonAsync("/SketchPadType/Save", new { Name = "B7-t2" })).EnsureSuccessStatusCode();
        Assert.Contains((await Get("/SketchPadType/List")).EnumerateArray(), t => S(t, "name") == "B7-t2");
        foreach (var y in new[] { 2026, 2025 }) await _c.PostAsJsonAsync("/api/SketchPad/SaveSketchPadRecord", new { SketchPadID = 7007, Time = $"{y}-01-02T00:00:00" });
        var rec = await _c.PostAsJsonAsync("/api/SketchPad/GetSketchPadRecordPages", new { SketchPadID = 7007, StartTime = "2026-01-01T00:00:00" });
        Assert.Equal(1, (await AppFixture.Json(rec)).GetProperty("totalCount").GetInt32());
        await Call("/api/SketchPad/SaveResource", Form("File", "x.svg", "<svg/>", "Name", "B7icon.svg"));
        Assert.Equal(1, (await Get("/api/SketchPad/GetResourceList?name=B7icon")).GetArrayLength());
        var preview = (await _c.GetAsync("/api/SketchPad/PreviewResource?Name=B7icon.svg")).Content;
        Assert.Equal("image/svg+xml<svg/>", preview.Headers.ContentType.MediaType + await preview.ReadAsStringAsync());
    }

    [Fact]
    public async Task ModelTypesAndModelFiles()
    {
        await Call("/ModelType/Add?name=B7-mt");
        var id = S(await Get("/ModelType/GetModelType?name=B7-mt"), "id");
        await Call($"/ModelType/Edit?id={id}&name=B7-mt2&editor=b");
        await Call("/Model/Save", Form("File", "m.glb", "glb1", "Name", "B7m1", "Type", "B7-mt2", "Dimension", "3D"));
        await Call("/Model/BatchUpload", Form("files", "B7m2.glb", "glb2", "type", "B7-mt2", "dimension", "3D"));
        var t = (await Get("/ModelType/List?name=B7-"))[0];
        Assert.Equal("B7-mt2b2", S(t, "name") + S(t, "editor") + S(t, "modelCount"));
        var models = await Get("/Model/ModelList?dimonsion=3D&type=B7-mt2");
        Assert.Equal("B7m2,B7m1", string.Join(",", models.EnumerateArray().Select(m => S(m, "name"))));
        Assert.Equal("glb1", await _c.GetStringAsync($"/Model/Preview/{S(models[1], "fileName")}"));
        var download = (await _c.GetAsync($"/api/Model/DownloadModel?id={S(models[1], "id")}")).Content;
        Assert.Equal("B7m1.glbglb1", download.Headers.ContentDisposition.FileNameStar + await download.ReadAsStringAsync());
        var ids = string.Join(",", models.EnumerateArray().Select(m => S(m, "id")));
        await Call("/Model/Import", await Zip($"/Model/Export?ids={ids}", "file"));
        await Call($"/Model/Delete?ids={ids}");
        Assert.Equal(2, _app.Query(db => db.ModelFile.Count(m => m.Type == "B7-mt2" && m.FileName != null)));
        await Call($"/ModelType/Delete?id={id}");
        Assert.Equal(0, (await Get("/ModelType/List?name=B7-")).GetArrayLength());
    }
}
