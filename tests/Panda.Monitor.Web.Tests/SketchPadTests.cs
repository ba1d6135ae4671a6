namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class SketchPadTests(AppFixture app)
{
    private readonly HttpClient _c = app.CreateClient();

    private static MultipartFormDataContent Form(string part, byte[] file, params string[] fields)
    {
        var f = new MultipartFormDataContent { { new ByteArrayContent(file), part, "B7m.glb" } };
        for (var i = 0; i < fields.Length; i += 2) f.Add(new StringContent(fields[i + 1]), fields[i]);
        return f;
    }

    private async Task<JsonElement> Get(string url)
    {
        var j = await _c.GetFromJsonAsync<JsonElement>(url);
        return j.ValueKind == JsonValueKind.Object && j.TryGetProperty("list", out var l) ? l : j;
    }

    private static string S(JsonElement e, string p) => e.GetProperty(p).ToString();

    private static string Names(JsonElement list, string p) => string.Join(",", list.EnumerateArray().Select(e => S(e, p)));

    [Fact]
    public async Task DrawingsTheirFilesPointsRecordsAndResources()
    {
        app.Seed(new PandaDevice { Code = "B7-S", Name = "B7site" }, new PandaDevice { Code = "B7-D", DeviceType = "B7-p" }, new IotDeviceTypeConfig { Name = "B7-p", Icon = "b7.png" });
        await _c.PostAsJsonAsync("/SketchPadType/Save", new { Name = "B7-t" });
        var form = Form("File", "{\"c\":\"B7-D\"}"u8.ToArray(), "Name", "B7pad", "SiteCode", "B7-S", "Dimension", "2D", "TypeID", S((await Get("/SketchPadType/List"))[0], "id"));
        var said = await (await _c.PostAsync("/SketchPad/SaveSketchPad", form)).Content.ReadAsStringAsync();
        var pad = (await Get("/SketchPad/List?siteInfo=B7si"))[0];
        Assert.Equal("添加成功B7-t", said + S(pad, "typeName"));
        Assert.Equal("{\"c\":\"B7-D\"}", await _c.GetStringAsync($"/api/SketchPad/SketchContent?dimension=2D&siteCode=B7-S&fileName={S(pad, "fileName")}"));
        var id = S(pad, "id");
        await _c.GetAsync($"/SketchPad/Edit?id={id}&name=B7n");
        await _c.GetAsync($"/SketchPad/CaseTemplate?Id={id}");
        await _c.PostAsync("/SketchPad/Import", Form("File", await _c.GetByteArrayAsync($"/SketchPad/Export?Ids={id}")));
        var type = (await Get("/SketchPad/DeviceTypeName"))[0];
        Assert.Equal("False,True,False;b7.png1", Names(await Get("/api/SketchPad/SketchpadManageData?name=B7n"), "isTemplate") + ";" + S(type, "icon") + S(type, "count"));
        await _c.GetAsync($"/SketchPad/DeleteByID?ids={Names(await Get("/SketchPad/List"), "id")}");
        Assert.Empty(app.Query(db => db.SketchPad.ToList()));
        foreach (var y in new[] { 2026, 2025 }) await _c.PostAsJsonAsync("/api/SketchPad/SaveSketchPadRecord", new { SketchPadID = 7, Time = $"{y}-01-02" });
        var records = await _c.PostAsJsonAsync("/api/SketchPad/GetSketchPadRecordPages", new { SketchPadID = 7, StartTime = "2026-01-01" });
        Assert.Equal("1", S(await AppFixture.Json(records), "totalCount"));
        await _c.PostAsync("/api/SketchPad/SaveResource", Form("File", "<svg/>"u8.ToArray(), "Name", "B7icon.svg"));
        var preview = (await _c.GetAsync("/api/SketchPad/PreviewResource?Name=" + Names(await Get("/api/SketchPad/GetResourceList?name=B7icon"), "name"))).Content;
        Assert.Equal("image/svg+xml<svg/>", preview.Headers.ContentType.MediaType + await preview.ReadAsStringAsync());
    }

    [Fact]
    public async Task ModelTypesAndModelFiles()
    {
        await _c.GetAsync("/ModelType/Add?name=B7-mt");
        var id = S(await Get("/ModelType/GetModelType?name=B7-mt"), "id");
        await _c.GetAsync($"/ModelType/Edit?id={id}&name=B7-mt2&editor=b");
        await _c.PostAsync("/Model/Save", Form("File", "glb1"u8.ToArray(), "Name", "B7m1", "Type", "B7-mt2", "Dimension", "3D"));
        await _c.PostAsync("/Model/BatchUpload", Form("files", "glb2"u8.ToArray(), "type", "B7-mt2", "dimension", "3D"));
        var models = await Get("/Model/ModelList?dimonsion=3D&type=B7-mt2");
        var type = (await Get("/ModelType/List?name=B7-"))[0];
        var download = (await _c.GetAsync($"/api/Model/DownloadModel?id={S(models[1], "id")}")).Content;
        Assert.Equal("B7-mt2b2;B7m,B7m1;glb1;B7m1.glbglb1", S(type, "name") + S(type, "editor") + S(type, "modelCount") + ";" + Names(models, "name") + ";"
            + await _c.GetStringAsync($"/Model/Preview/{S(models[1], "fileName")}") + ";" + download.Headers.ContentDisposition.FileNameStar + await download.ReadAsStringAsync());
        var ids = Names(models, "id");
        await _c.PostAsync("/Model/Import", Form("file", await _c.GetByteArrayAsync($"/Model/Export?ids={ids}")));
        await _c.GetAsync($"/Model/Delete?ids={ids}");
        await _c.GetAsync($"/ModelType/Delete?id={id}");
        Assert.Equal(2, app.Query(db => db.ModelFile.Count(m => m.Type == "B7-mt2" && m.FileName != null)));
        Assert.Equal(0, (await Get("/ModelType/List?name=B7-")).GetArrayLength());
    }
}
