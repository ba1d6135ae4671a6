// Managed stand-in for Hikvision's HCNetSDK (the native door-controller SDK): only the calls DoorService makes.
// Login, alarm channel and logout talk over HTTP to the door-device host of stubs/PlatformStandIn at ip:port.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;

namespace HKSdk
{
    public static class CHCNetSDK
    {
        public const int COMM_ALARM_ACS = 0x5002, MAJOR_ALARM = 1, MAJOR_EVENT = 5, NET_DVR_PASSWORD_ERROR = 1, NET_DVR_NETWORK_FAIL_CONNECT = 7;

        public class NET_DVR_ALARMER { public string sDeviceIP { get; set; } }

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

        public delegate bool MSGCallBack_V31(int lCommand, NET_DVR_ALARMER pAlarmer, NET_DVR_ACS_ALARM_INFO pAlarmInfo, IntPtr pUser);

        private static readonly HttpClient Http = new HttpClient();
        private static readonly ConcurrentDictionary<int, (string Url, string Ip)> Users = new();
        private static readonly ConcurrentDictionary<int, Timer> Chans = new();
        private static MSGCallBack_V31 _callBack;
        private static uint _error;
        private static int _next;

        public static bool NET_DVR_Init() => true;

        public static uint NET_DVR_GetLastError() => _error;

        public static int NET_DVR_Login_V30(string sDVRIP, int wDVRPort, string sUserName, string sPassword)
        {
            var url = $"http://{sDVRIP}:{wDVRPort}/SDK";
            try
            {
                var res = Http.PostAsJsonAsync(url + "/login", new { user = sUserName, pass = sPassword }).Result;
                if (!res.IsSuccessStatusCode) { _error = NET_DVR_PASSWORD_ERROR; return -1; }
            }
            catch (HttpRequestException) { _error = NET_DVR_NETWORK_FAIL_CONNECT; return -1; }
            var id = Interlocked.Increment(ref _next) - 1;
            Users[id] = (url, sDVRIP);
            return id;
        }

        public static bool NET_DVR_SetDVRMessageCallBack_V31(MSGCallBack_V31 fMessageCallBack, IntPtr pUser)
        {
            _callBack = fMessageCallBack;
            return true;
        }

        /// <summary>布防：设备上报的事件经回调交给调用方</summary>
        public static int NET_DVR_SetupAlarmChan_V41(int lUserID)
        {
            if (!Users.TryGetValue(lUserID, out var u)) return -1;
            var chan = Interlocked.Increment(ref _next);
            Chans[chan] = new Timer(_ =>
            {
                try
                {
                    foreach (var e in Http.GetFromJsonAsync<List<NET_DVR_ACS_ALARM_INFO>>(u.Url + "/events").Result)
                        _callBack?.Invoke(COMM_ALARM_ACS, new NET_DVR_ALARMER { sDeviceIP = u.Ip }, e, IntPtr.Zero);
                }
                catch (Exception) { }
            }, null, 0, 300);
            return chan;
        }

        public static bool NET_DVR_CloseAlarmChan_V30(int lAlarmHandle)
        {
            if (!Chans.TryRemove(lAlarmHandle, out var t)) return false;
            t.Dispose();
            return true;
        }

        public static bool NET_DVR_Logout(int lUserID) => Users.TryRemove(lUserID, out _);
    }
}
