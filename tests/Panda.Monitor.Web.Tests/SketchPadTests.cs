using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;
using Xunit;

namespace Panda.Monitor.Web.Tests
{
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

        private async Task<JsonElement[]> List(string url, string prop = null)
        {
            var j = await AppFixture.Json(await _c.GetAsync(url));
            return (prop == null ? j : j.GetProperty(prop)).EnumerateArray().ToArray();
        }

        private static string S(JsonElement e, string p) => e.GetProperty(p).ToString();

        private async Task Ok(HttpResponseMessage r) => Assert.True(r.IsSuccessStatusCode, await r.Content.ReadAsStringAsync());

        [Fact]
        public async Task DrawingsAreSavedListedEditedCopiedExportedAndShowTheirPoints()
        {
            _app.Seed(new SketchPadType { Name = "B7-流程" }, new PandaDevice { Code = "B7-S", Name = "B7泵房" }, new PandaDevice { Code = "B7-D", DeviceType = "B7-泵" }, new IotDeviceTypeConfig { Name = "B7-泵", Icon = "b7.png" });
            var type = _app.Query(db => db.SketchPadType.Single(t => t.Name == "B7-流程").ID);
            var save = await _c.PostAsync("/SketchPad/SaveSketchPad", Form("File", "a.json", "{\"c\":\"B7-D\"}", "Name", "B7图", "SiteCode", "B7-S", "Dimension", "2D", "TypeID", $"{type}"));
            Assert.Equal("添加成功", await save.Content.ReadAsStringAsync());
            var pad = (await List("/SketchPad/List?siteInfo=B7泵&pageSize=9", "list")).Single();
            var (id, file) = (S(pad, "id"), S(pad, "fileName"));
            Assert.Equal("B7-流程", S(pad, "typeName"));
            Assert.Equal("{\"c\":\"B7-D\"}", await _c.GetStringAsync($"/api/SketchPad/SketchContent?dimension=2D&siteCode=B7-S&fileName={file}"));
            Assert.Equal(12, (await _c.GetByteArrayAsync($"/SketchPad/Preview/2D/B7-S/{file}")).Length);
            await Ok(await _c.GetAsync($"/SketchPad/Edit?id={id}&name=B7新图"));
            await Ok(await _c.GetAsync($"/SketchPad/CaseTemplate?Id={id}"));
            Assert.Equal("True,False", string.Join(",", (await List("/api/SketchPad/SketchpadManageData?name=B7新图")).Select(p => S(p, "isTemplate"))));
            Assert.Equal(2, (await List("/SketchPad/PointDetails")).Count(p => S(p, "deviceCode") == "B7-D"));
            var t = (await List("/SketchPad/DeviceTypeName")).Single(t => S(t, "name") == "B7-泵");
            Assert.Equal("b7.png1", S(t, "icon") + S(t, "count"));
            var zip = new MultipartFormDataContent { { new ByteArrayContent(await _c.GetByteArrayAsync($"/SketchPad/Export?Ids={id}")), "File", "x.zip" } };
            await Ok(await _c.PostAsync("/SketchPad/Import", zip));
            var ids = _app.Query(db => db.SketchPad.Where(p => p.Name == "B7新图").Select(p => p.ID).ToList());
            Assert.Equal(3, ids.Count);
            await Ok(await _c.GetAsync($"/SketchPad/DeleteByID?ids={string.Join(",", ids)}"));
            Assert.Empty(await List("/SketchPad/List?siteCode=B7-S", "list"));
        }

        [Fact]
        public async Task TypesRecordsAndResourcesAreStoredAndReadBack()
        {
            await Ok(await _c.PostAsJsonAsync("/SketchPadType/Save", new { Name = "B7-类型" }));
            Assert.Contains(await List("/SketchPadType/List", "list"), t => S(t, "name") == "B7-类型");
            foreach (var time in new[] { "2026-01-02", "2025-01-02" }) await _c.PostAsJsonAsync("/api/SketchPad/SaveSketchPadRecord", new { SketchPadID = 7007, Time = time + "T00:00:00" });
            var rec = await AppFixture.Json(await _c.PostAsJsonAsync("/api/SketchPad/GetSketchPadRecordPages", new { SketchPadID = 7007, StartTime = "2026-01-01T00:00:00" }));
            Assert.Equal(1, rec.GetProperty("totalCount").GetInt32());
            await Ok(await _c.PostAsync("/api/SketchPad/SaveResource", Form("File", "x.svg", "<svg/>", "Name", "B7图标.svg")));
            Assert.Single(await List("/api/SketchPad/GetResourceList?name=B7图标"));
            var preview = (await _c.GetAsync("/api/SketchPad/PreviewResource?Name=B7图标.svg")).Content;
            Assert.Equal("image/svg+xml<svg/>", preview.Headers.ContentType.MediaType + await preview.ReadAsStringAsync());
        }

        [Fact]
        public async Task ModelTypesAndModelFiles()
        {
            await Ok(await _c.GetAsync("/ModelType/Add?name=B7-阀"));
            var id = (await AppFixture.Json(await _c.GetAsync("/ModelType/GetModelType?name=B7-阀"))).GetProperty("id");
            await Ok(await _c.GetAsync($"/ModelType/Edit?id={id}&name=B7-泵阀&editor=b"));
            await Ok(await _c.PostAsync("/Model/Save", Form("File", "m.glb", "glb1", "Name", "B7阀1", "Type", "B7-泵阀", "Dimension", "3D")));
            await Ok(await _c.PostAsync("/Model/BatchUpload", Form("files", "B7阀2.glb", "glb2", "type", "B7-泵阀", "dimension", "3D")));
            var t = (await List("/ModelType/List?name=B7-", "list")).Single();
            Assert.Equal("B7-泵阀b2", S(t, "name") + S(t, "editor") + S(t, "modelCount"));
            var models = await List("/Model/ModelList?dimonsion=3D&type=B7-泵阀");
            Assert.Equal("B7阀2,B7阀1", string.Join(",", models.Select(m => S(m, "name"))));
            Assert.Equal("glb1", await _c.GetStringAsync($"/Model/Preview/{S(models[1], "fileName")}"));
            var download = (await _c.GetAsync($"/api/Model/DownloadModel?id={S(models[1], "id")}")).Content;
            Assert.Equal("B7阀1.glbglb1", download.Headers.ContentDisposition.FileNameStar + await download.ReadAsStringAsync());
            var ids = string.Join(",", models.Select(m => S(m, "id")));
            await Ok(await _c.PostAsync("/Model/Import", new MultipartFormDataContent { { new ByteArrayContent(await _c.GetByteArrayAsync($"/Model/Export?ids={ids}")), "file", "x.zip" } }));
            await Ok(await _c.GetAsync($"/Model/Delete?ids={ids}"));
            Assert.Equal(2, _app.Query(db => db.ModelFile.Count(m => m.Type == "B7-泵阀" && m.FileName != null)));
            await Ok(await _c.GetAsync($"/ModelType/Delete?id={id}"));
            Assert.Empty(await List("/ModelType/List?name=B7-", "list"));
        }
    }
}
