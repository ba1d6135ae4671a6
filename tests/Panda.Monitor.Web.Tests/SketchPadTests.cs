/*
 * Covers drawing-board, resource and 3D-model endpoints in one test, feeding IDs and file names
 * from one response into the next request. F builds multipart uploads and V pulls field values out
 * of the response text with a regex.
 */
using System.Text.RegularExpressions;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class SketchPadTests(AppFixture app)
{
    /// <summary>
    /// kv[0] names the file part, which is always sent as m.glb. The remaining items pair up as
    /// field name, then value.
    /// </summary>
    static MultipartFormDataContent F(byte[] b, params string[] kv)
    {
        var f = new MultipartFormDataContent { { new ByteArrayContent(b), kv[0], "m.glb" } };
        foreach (var p in kv[1..].Chunk(2)) f.Add(new StringContent(p[1]), p[0]);
        return f;
    }

    /// <summary>
    /// Joins every value after the key p, quoted or not, up to a comma or quote. For example,
    /// 'id':7,'id':8 yields 7,8.
    /// </summary>
    static string V(string s, string p = "id") => string.Join(",", Regex.Matches(s, $"(?<='{p}':'?)[^,']+"));

    Task<string> A(string u, object b = null) => app.Api(u, b);

    [Fact]
    public async Task DrawingsModelsAndTheirFiles()
    {
        app.Seed(new PandaDevice { Code = "B7-D", DeviceType = "B7-p" }, new IotDeviceTypeConfig { Name = "B7-p", Icon = "i" });
        await A("/SketchPadType/Save", new { Name = "B7-t" });
        // V joins every id in the type list, so this assumes the list holds only the type saved
        // above.
        var pad = await A("/SketchPad/SaveSketchPad", F("\"B7-D\""u8.ToArray(), "File", "SiteCode", "B7-S", "Dimension", "2D", "TypeID", V(await A("/SketchPadType/List"))))
            + await A("/SketchPad/List?siteCode=B7-S");
        var id = V(pad);
        await A($"/SketchPad/Edit?id={id}&name=B7n");
        await A("/SketchPad/CaseTemplate?Id=" + id);
        // Round-trips the pad through export and then import.
        await A("/SketchPad/Import", F(await app.CreateClient().GetByteArrayAsync("/SketchPad/Export?Ids=" + id), "File"));
        Assert.Matches("添加成功.*'B7-t'.*'B7-D'false,true,false.*'i','count':1", pad + await A($"SketchPad/SketchContent?dimension=2D&siteCode=B7-S&fileName={V(pad, "fileName")}")
            + V(await A("SketchPad/SketchpadManageData?name=B7n"), "isTemplate") + await A("/SketchPad/DeviceTypeName"));
        // Deletes every listed pad in one call, so the later list reports a total of 0.
        await A("/SketchPad/DeleteByID?ids=" + V(await A("/SketchPad/List")));
        // Records are saved for pads 7 and 8, but only pad 7's page is queried, and it must total
        // 1.
        foreach (var i in new[] { 7, 8 }) await A("SketchPad/SaveSketchPadRecord", new { SketchPadID = i });
        await A("SketchPad/SaveResource", F("<svg/>"u8.ToArray(), "File", "Name", "B7i.svg"));
        Assert.Matches("'totalCount':0.*'totalCount':1.*B7i.svg.*<svg/>", await A("/SketchPad/List") + await A("SketchPad/GetSketchPadRecordPages", new { SketchPadID = 7 })
            + await A("SketchPad/GetResourceList?name=B7i") + await A("SketchPad/PreviewResource?Name=B7i.svg"));
        await A("/ModelType/Add?name=B7-mt");
        await A("/Model/BatchUpload", F("glb"u8.ToArray(), "files", "type", "B7-mt"));
        // Renames the type to B7-mu with editor b, which the model list and type list below rely
        // on.
        await A($"/ModelType/Edit?id={V(await A("/ModelType/GetModelType?name=B7-mt"))}&name=B7-mu&editor=b");
        var m = await A("/Model/ModelList?type=B7-mu");
        // Preview and download each return the uploaded glb bytes, hence glbglb.
        Assert.Matches("'m'.*glbglb.*'modelCount':1.*'b'", m + await A("/Model/Preview/" + V(m, "fileName")) + await A("Model/DownloadModel?id=" + V(m)) + await A("/ModelType/List?name=B7-"));
    }
}
