/*
 * Exercises DeviceManage endpoints on B4-M devices: add and update, list queries with sorting and
 * search, duplicate and empty-value checks, field fixes, grouping and field-value lookups. It then
 * imports an Excel list of codes (one duplicated, one empty) into B4-X and exports it with
 * history, reading the sheets back with MiniExcel.
 */
using MiniExcelLibs;
using static Xunit.Assert;
namespace Panda.Monitor.Web.Tests;

[Collection("app")]
public class DeviceManageTests(AppFixture app)
{
    [Fact]
    public async Task Jobs()
    {
        Task<string> A(string u, object b = null) => app.Api("DeviceManage/" + u, b);
        PandaDevice D(string c, string a) => new() { Code = "B4-M" + c, Name = a, DeviceType = "B4-M", Address = a };
        PandaDevice x = D("4", null), y = D("1", "北");
        // y is added and then updated, and x, with a null Address, is reported as empty.
        Matches("新增成功更新成功.*空", await A("AddOrUpdatePandaDevice", y) + await A("AddOrUpdatePandaDevice", y) + await A("AddOrUpdatePandaDevice", x));
        app.Seed(D("2", "南"), D("3", "南"), x);
        // query=南 matches B4-M2 and B4-M3, and "Code desc" puts B4-M3 first; name is null because
        // only Code is selected.
        Matches("\\[{'id':[1-9]\\d*,'code':'B4-M3','name':null.*重复.*空值", await A("GetDeviceList?device=B4-M&sorts=Code desc&fields=Code&query=南") + await A("CheckDeviceList?device=B4-M&fields=Address"));
        // Setting x's Address to 南 makes three devices share it.
        await A("FixDeviceInfo", new[] { new { x.ID, Field = "Address", Value = "南" } }); Matches("'南':3}.*B4-M4", await A("GetDeviceFieldGroup?accountName=B4-M&fields=Address&querys=Address=南") + await A("GetDeviceDetailInfo?accountName=B4-M"));
        await A("SetAccoutType"); Contains("'B4-M':1", await A("GetAccountFieldValues?tableName=IotDeviceTypeConfig&fields=Name"));
        // A table name like this must give a failure status, which Api turns into
        // HttpRequestException.
        await ThrowsAsync<HttpRequestException>(() => A("GetAccountFieldValues?tableName=Database&fields=x"));
        var f = new MemoryStream();
        // An Excel sheet with a Code column holding B4-E twice and one null.
        f.SaveAs(new[] { "B4-E", "B4-E", null }.Select(c => new { Code = c }));
        // Checked with isCheck both true and false; each run expects one new row, no updates, and
        // a duplicate and a missing code reported.
        foreach (var c in new[] { true, false }) Matches("新增1.*更新0.*重复.*缺少", await A($"ImportDeviceInfos?accountName=B4-X&deviceType=t&userID=1&userName=u&isCheck={c}", new MultipartFormDataContent { { new ByteArrayContent(f.ToArray()), "file", "d.xlsx" } }));
        app.Seed(new SensorHistory { DeviceCode = "B4-E", SensorName = "P", Time = new(2026, 1, 1), Value = 2 });
        f = new(await app.CreateClient().GetByteArrayAsync("/api/DeviceManage/ExportDeviceInfos?accountName=B4-X&IsData=true&fieldGroup=Code"));
        // Joins the first row of the named sheet with spaces.
        string R(string s) => string.Join(" ", f.QueryAsDataTable(true, s).Rows[0].ItemArray);
        // "B4-E" from Devices runs straight into "B4-E P 2026-01-01 2" from History.
        Equal("B4-EB4-E P 2026-01-01 2", R("Devices") + R("History"));
    }
}
