// Stand-in for Hikvision's native device SDK (HCNetSDK): the calls DoorService makes, over HTTP to the door
// controllers that stubs/PlatformStandIn plays at ip:port.
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;

namespace HKSdk;

public static class CHCNetSDK
{
    public const int COMM_ALARM_ACS = 0x5002, MAJOR_EVENT = 5;

    public class NET_DVR_ACS_ALARM_INFO
    {
        public uint dwMajor { get; set; }
        public uint dwMinor { get; set; }
        public DateTime struTime { get; set; }
        public uint dwDoorNo { get; set; }
        public uint dwCardReaderNo { get; set; }
        public string sEmployeeNo { get; set; }
        public string sName { get; set; }
    }

    public delegate bool MSGCallBack(int lCommand, string sDeviceIP, NET_DVR_ACS_ALARM_INFO pAlarmInfo);

    private static readonly HttpClient Http = new();
    private static readonly ConcurrentDictionary<int, string> Users = new();
    private static readonly ConcurrentDictionary<int, Timer> Chans = new();
    private static MSGCallBack _callBack;
    private static int _next;

    public static int NET_DVR_Login_V30(string ip, int port, string user, string pass)
    {
        if (!Http.PostAsJsonAsync($"http://{ip}:{port}/SDK/login", new { user, pass }).Result.IsSuccessStatusCode) return -1;
        Users[++_next] = $"{ip}:{port}";
        return _next;
    }

    public static void NET_DVR_SetDVRMessageCallBack_V31(MSGCallBack callBack) => _callBack = callBack;

    // Arming polls the controller's events into the callback
    public static int NET_DVR_SetupAlarmChan_V41(int userID)
    {
        if (!Users.TryGetValue(userID, out var a)) return -1;
        Chans[++_next] = new Timer(_ =>
        {
            try
            {
                foreach (var e in Http.GetFromJsonAsync<List<NET_DVR_ACS_ALARM_INFO>>($"http://{a}/SDK/events").Result) _callBack(COMM_ALARM_ACS, a.Split(':')[0], e);
            }
            catch { }
        }, null, 0, 300);
        return _next;
    }

    public static bool NET_DVR_CloseAlarmChan_V30(int handle) => Chans.TryRemove(handle, out var t) && t.Change(-1, -1);

    public static bool NET_DVR_Logout(int userID) => Users.TryRemove(userID, out _);
}
