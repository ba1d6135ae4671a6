/*
 * Checks behaviour that spans the whole application rather than one controller. The database
 * schema must answer a query, and each Swagger document must list exactly its own controllers. A
 * failed input check must become a 500 response carrying its message, and the authorization filter
 * must refuse a caller who lacks the required level.
 */
using System.Net;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class FoundationTests
{
    private readonly AppFixture _app;

    public FoundationTests(AppFixture app) => _app = app;

    /// <summary>
    /// Maps each Swagger document name to the exact set of controllers it must expose, no more and
    /// no fewer.
    /// </summary>
    private static readonly Dictionary<string, string[]> Docs = new()
    {
        ["monitor"] = new[] { "Device", "Sensor", "Group", "IOTPlatform", "Report", "SourceWater", "WaterQuality", "AcrossTable", "BI", "Leakage", "MonitorConfig", "PipeManage", "PointAddress", "Prediction", "StationAttention", "WaterWorks" },
        ["mobileMonitor"] = new[] { "MobileDevice" },
        ["manage"] = new[] { "DeviceManage", "DeviceAccess" },
        ["security"] = new[] { "Alarm", "Door", "Video" },
        ["configuration"] = new[] { "SketchPad", "SketchPadType", "Model", "ModelType" },
        ["FenmeViaServer"] = new[] { "FenmeViaServer" },
        ["Patrol"] = new[] { "Patrol" },
        ["UnifiedAccess"] = new[] { "UnifiedAccess" },
    };

    [Fact]
    public async Task StartsWithSchemaAndEachSwaggerDocumentListsItsOwnControllers()
    {
        // A count is never negative, so this assertion only forces a query to show that the schema
        // exists.
        Assert.True(_app.Query(db => db.PandaDevice.Count()) >= 0);
        var client = _app.CreateClient();
        foreach (var (doc, own) in Docs)
        {
            // Each path is cut to its controller segment. For example, /api/Device/DeviceTree
            // becomes /Device/DeviceTree, and index 1 after splitting is Device. The set collapses
            // repeats.
            var paths = (await client.GetFromJsonAsync<JsonElement>($"/swagger/{doc}/swagger.json")).GetProperty("paths")
                .EnumerateObject().Select(p => p.Name.Replace("/api/", "/").Split('/')[1]).ToHashSet();
            Assert.Equal(own.OrderBy(c => c), paths.OrderBy(c => c));
        }
    }

    [Fact]
    public async Task ThrownCheckAnswers500WithItsMessage()
    {
        // An empty DeviceTypes value trips the input check whose message is asserted below.
        var response = await _app.CreateClient().PostAsJsonAsync("/api/Device/DeviceTree", new { DeviceTypes = "" });
        Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
        var body = await response.Content.ReadFromJsonAsync<System.Text.Json.JsonElement>();
        // The body's own status code must also differ from 0000, not only the HTTP status.
        Assert.NotEqual("0000", body.GetProperty("statusCode").GetString());
        Assert.Equal("设备类型不能为空！", body.GetProperty("errMsg").GetString());
    }

    [Fact]
    public async Task ApiAuthorizeRefusesCallerWithoutCjLevel()
    {
        // The test client has no caller with the required level, so the API must answer 403.
        var response = await _app.CreateClient().PostAsJsonAsync("/api/IOTPlatform/SaveControlRole?option=add", new { CreatPeople = "a", UserID = 1 });
        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }
}
