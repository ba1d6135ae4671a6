using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml.Linq;
using HKSdk;
using Microsoft.Extensions.DependencyInjection;

namespace Panda.Monitor.Infrastructure;

public partial class DoorService
{
    private static readonly HttpClient Http = new();
    private static readonly ConcurrentDictionary<string, int> Logins = new(), Chans = new();

    // ISC signs method, Accept, Content-Type, x-ca-key and path with HMAC-SHA256; answers data (or its field)
    private static async Task<T> Isc<T>(ISCHostParam h, string api, object body = null, string field = "list")
    {
        var path = "/artemis/api" + api;
        var req = new HttpRequestMessage(HttpMethod.Post, $"http://{h.Host}{path}") { Content = JsonContent.Create(body ?? new { pageNo = 1, pageSize = 1000 }) };
        var sign = HMACSHA256.HashData(Encoding.UTF8.GetBytes(h.AppSecret), Encoding.UTF8.GetBytes($"POST\n*/*\n{req.Content.Headers.ContentType}\nx-ca-key:{h.AppKey}\n{path}"));
        foreach (var (k, v) in new[] { ("Accept", "*/*"), ("X-Ca-Key", h.AppKey), ("X-Ca-Signature-Headers", "x-ca-key"), ("X-Ca-Signature", Convert.ToBase64String(sign)) })
            req.Headers.Add(k, v);
        var json = await (await Http.SendAsync(req)).EnsureSuccessStatusCode().Content.ReadFromJsonAsync<JsonElement>();
        var data = json.GetProperty("code").GetString() == "0" ? json.GetProperty("data") : throw new Exception(json.GetProperty("msg").GetString());
        return (field == null ? data : data.GetProperty(field)).Deserialize<T>(JsonSerializerOptions.Web);
    }

    private static ISCHostParam IscHost => new() { Host = ConfigHelper.Get("IscHost"), AppKey = ConfigHelper.Get("IscAppKey"), AppSecret = ConfigHelper.Get("IscAppSecret") };

    private DoorInfoResult Door(string code) => _db.Door.FirstOrDefault(d => d.Code == code) ?? throw new Exception("门禁不存在！");

    // ISC doors can take every command but the current lock state
    public Task<DoorAbilityResult> GetDoorAbilityAsync(string code)
    {
        var d = Door(code);
        bool Can(int s) => d.Platform == "ISC" && d.LockState != s;
        return Task.FromResult(new DoorAbilityResult { AlwaysOpen = Can(0), Close = Can(1), Open = Can(2), AlwaysClose = Can(3) });
    }

    public async Task ControlDoorAsync(DoorControlParam p)
    {
        var (d, now, t) = (Door(p.Code), DateTime.Now, p.ControlType);
        var r = (await Isc<JsonElement[]>(IscHost, "/acs/v1/door/doControl", new { doorIndexCodes = new[] { d.IndexCode }, controlType = t }, null))[0].GetProperty("controlResultCode");
        if (r.GetInt32() != 0) throw new Exception("门禁控制失败：" + r);
        d.LockState = t;
        await _db.Save(new DoorStatusResult { DoorCode = d.Code, LockState = t, Time = now }, new DoorControlResult { DoorCode = d.Code, ControlType = t, UserName = p.UserName, ControlTime = now },
            new RemoteOperationLog { DeviceCode = d.Code, Content = d.Name + "常开关门开门常闭".Substring(t * 2, 2), UserName = p.UserName, OperateTime = now });
    }

    public async Task<string> SyncDoorPerson()
    {
        var users = _db.DoorUser.Where(u => _db.Door.Any(d => d.Code == u.DoorCode && d.Platform == "ISC")).Select(u => new { clientId = u.UserCode, personId = u.UserCode, personName = u.UserName }).Distinct().ToList();
        return $"下发{users.Count}人，失败{(await Isc<JsonElement[]>(IscHost, "/resource/v1/person/batch/add", users, "failures")).Length}人";
    }

    public Task<List<HKISC_AccessListResult>> GetHKISCAccessList(ISCHostParam p) => Isc<List<HKISC_AccessListResult>>(p, "/acs/v1/privilege/group");

    public Task<List<ISCDeviceInfo>> GetISCDeviceList(ISCHostParam p) => Isc<List<ISCDeviceInfo>>(p, "/resource/v1/acsDevice/acsDeviceList");

    public Task<List<ISCDoorInfo>> GetISCDoorList(ISCHostParam p) => Isc<List<ISCDoorInfo>>(p, "/resource/v1/acsDoor/acsDoorList");

    public async Task<List<StatusInfo>> GetISCDoorStatus(ISCHostParam p) =>
        await Isc<List<StatusInfo>>(p, "/acs/v1/door/states", new { doorIndexCodes = (await GetISCDoorList(p)).Select(d => d.DoorIndexCode) }, "authDoorList");

    public async Task<DeviceBasicData> GetYSDeviceInfo(string ip)
    {
        var x = XElement.Parse(await Http.GetStringAsync($"http://{ip}/ISAPI/System/deviceInfo"));
        string V(string n) => x.Elements().FirstOrDefault(e => e.Name.LocalName == n)?.Value;
        return new DeviceBasicData { Model = V("model"), SerialNumber = V("serialNumber"), FirmwareVersion = V("firmwareVersion") };
    }

    public Task<int> HKSDKDeviceLogin(string ip, string port, string user, string pass)
    {
        var id = CHCNetSDK.NET_DVR_Login_V30(ip, int.Parse(port), user, pass);
        if (id >= 0) Logins[ip] = id;
        return Task.FromResult(id);
    }

    public Task<bool> HKSDKSetAlarm(string ip)
    {
        CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V31(OnAlarm);
        var chan = Logins.TryGetValue(ip, out var id) ? CHCNetSDK.NET_DVR_SetupAlarmChan_V41(id) : -1;
        if (chan >= 0) Chans[ip] = chan;
        return Task.FromResult(chan >= 0);
    }

    public Task<bool> HKSDKDeleteDevice(string ip)
    {
        if (Chans.TryRemove(ip, out var chan)) CHCNetSDK.NET_DVR_CloseAlarmChan_V30(chan);
        return Task.FromResult(Logins.TryRemove(ip, out var id) && CHCNetSDK.NET_DVR_Logout(id));
    }

    // Pass events become pass records, other events door alarms
    private static bool OnAlarm(int command, string ip, CHCNetSDK.NET_DVR_ACS_ALARM_INFO e)
    {
        using var scope = ServiceProviderHelper.ServiceProvider.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<BaseDBContext>();
        var d = db.Door.FirstOrDefault(d => d.Ip == ip && d.IndexCode == e.dwDoorNo + "");
        if (command != CHCNetSDK.COMM_ALARM_ACS || d == null) return false;
        db.Add(e.dwMajor == CHCNetSDK.MAJOR_EVENT
            ? new PersonTrackRecordResult { DoorCode = d.Code, UserCode = e.sEmployeeNo, UserName = e.sName, Direction = e.dwCardReaderNo == 1 ? "进" : "出", PassTime = e.struTime }
            : new AlarmRecord { DeviceCode = d.Code, DeviceType = "门禁", Level = 1, Content = $"{d.Name}报警(0x{e.dwMinor:X})", AlarmTime = e.struTime });
        return db.SaveChanges() > 0;
    }
}
