using MiniExcelLibs;

namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceManageTests(AppFixture app)
{
    async Task<string> Api(string url, object body = null) => await (await (body == null ? app.CreateClient().GetAsync("/api/DeviceManage/" + url)
        : app.CreateClient().PostAsync("/api/DeviceManage/" + url, body as HttpContent ?? JsonContent.Create(body)))).Content.ReadAsStringAsync();
    static PandaDevice D(string c, string n, string a) => new() { Code = c, Name = n, DeviceType = "B4-M", Address = a, DataSource = "iot" };

    [Fact]
    public async Task AddUpdateListChecksAndLedgers()
    {
        var add = D("B4-M1", "一号", "北");
        Assert.Equal("新增成功 更新成功 设备编码、名称和类型不能为空", string.Join(" ", await Api("AddOrUpdatePandaDevice", add), await Api("AddOrUpdatePandaDevice", add), await Api("AddOrUpdatePandaDevice", new { Code = "x" })));
        var blank = D("B4-M4", "外", null);
        app.Seed(D("B4-M2", "二号", "南"), D("B4-M3", "三号", "南"), blank);
        Assert.Matches("Count\":3,.*\"code\":\"B4-M3\",\"name\":null,.*\"南\"", await Api("GetDeviceList?device=B4-M&pageSize=2&pageIndex=1&sorts=Address desc,Code desc&fields=Code,Address&dataSource=iot&query=号"));
        Assert.Contains("\"Address\",\"values\":{\"南\":2}", await Api("GetDeviceFieldGroup?accountName=B4-M&fields=Address&querys=Address=南"));
        Assert.Contains("\"B4-M\":4", await Api("GetAccountFieldValues?tableName=PandaDevice&fields=DeviceType"));
        Assert.Contains("不支持的表", await Api("GetAccountFieldValues?tableName=Database&fields=x"));
        await Api("SetAccoutType");
        Assert.Equal(1, app.Query(db => db.IotDeviceTypeConfig.Count(t => t.Name == "B4-M")));
        Assert.Equal(4, JsonDocument.Parse(await Api("GetDeviceDetailInfo?accountName=B4-M")).RootElement.GetArrayLength());
        Assert.Matches("B4-M2.*重复.*B4-M3.*重复.*B4-M4.*空值", await Api("CheckDeviceList?device=B4-M&fields=Address"));
        await Api("FixDeviceInfo", new[] { new { blank.ID, Field = "Address", Value = "新" } });
        Assert.Equal("新", app.Query(db => db.PandaDevice.Find(blank.ID).Address));
    }

    [Fact]
    public async Task ExcelImportChecksRowsThenExportReadsBack()
    {
        var xlsx = new MemoryStream();
        xlsx.SaveAs(new[] { new Dictionary<string, object> { ["Code"] = "B4-E1", ["Lon"] = 120.5 }, new() { ["Code"] = "B4-E1", ["Lon"] = null }, new() { ["Code"] = null, ["Lon"] = null } });
        foreach (var check in new[] { true, false })
            Assert.Equal("新增1条，更新0条，拒绝2条；第3行编码B4-E1重复；第4行缺少编码", await Api($"ImportDeviceInfos?accountName=B4-X&deviceType=t&userID=1&userName=u&isCheck={check}",
                new MultipartFormDataContent { { new ByteArrayContent(xlsx.ToArray()), "file", "d.xlsx" } }));
        app.Seed(new[] { 1, 3 }.Select(h => new SensorHistory { DeviceCode = "B4-E1", SensorName = "P", Time = new(2026, 1, 1, h, 0, 0), Value = h }).ToArray());
        var ms = new MemoryStream(await app.CreateClient().GetByteArrayAsync("/api/DeviceManage/ExportDeviceInfos?accountName=B4-X&IsData=true&fieldGroup=Code,Lon&dateGroup=day&exportAll=true"));
        string Row(string sheet) => string.Join(" ", ((IDictionary<string, object>)ms.Query(true, sheet).First()).Values);
        Assert.Equal("B4-E1 120.5", Row("Devices"));
        Assert.Equal("B4-E1 P 2026-01-01 2", Row("History"));
    }
}
