using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using HKSdk;
using Microsoft.Extensions.DependencyInjection;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 门禁主机：海康设备SDK登录、布防回调、登出，ISAPI基本信息
    /// </summary>
    public partial class DoorService
    {
        private static readonly ConcurrentDictionary<string, int> Logins = new(), AlarmChans = new();

        public async Task<DeviceBasicData> GetYSDeviceInfo(string ip)
        {
            var x = XElement.Parse(await IscClient.Http.GetStringAsync($"http://{ip}/ISAPI/System/deviceInfo"));
            string V(string name) => x.Elements().FirstOrDefault(e => e.Name.LocalName == name)?.Value;
            return new DeviceBasicData { DeviceName = V("deviceName"), Model = V("model"), SerialNumber = V("serialNumber"), FirmwareVersion = V("firmwareVersion") };
        }

        public Task<int> HKSDKDeviceLogin(string ip, string port, string user, string pass)
        {
            CHCNetSDK.NET_DVR_Init();
            var id = CHCNetSDK.NET_DVR_Login_V30(ip, int.Parse(port), user, pass);
            if (id >= 0) Logins[ip] = id;
            return Task.FromResult(id);
        }

        public Task<bool> HKSDKSetAlarm(string ip)
        {
            if (!Logins.TryGetValue(ip, out var id)) return Task.FromResult(false);
            CHCNetSDK.NET_DVR_SetDVRMessageCallBack_V31(OnAlarm, IntPtr.Zero);
            var chan = CHCNetSDK.NET_DVR_SetupAlarmChan_V41(id);
            if (chan >= 0) AlarmChans[ip] = chan;
            return Task.FromResult(chan >= 0);
        }

        public Task<bool> HKSDKDeleteDevice(string ip)
        {
            if (AlarmChans.TryRemove(ip, out var chan)) CHCNetSDK.NET_DVR_CloseAlarmChan_V30(chan);
            return Task.FromResult(Logins.TryRemove(ip, out var id) && CHCNetSDK.NET_DVR_Logout(id));
        }

        /// <summary>
        /// 布防回调：通行事件记为通行记录，报警记为门禁报警
        /// </summary>
        private static bool OnAlarm(int command, CHCNetSDK.NET_DVR_ALARMER alarmer, CHCNetSDK.NET_DVR_ACS_ALARM_INFO info, IntPtr user)
        {
            using var scope = ServiceProviderHelper.ServiceProvider.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<BaseDBContext>();
            var no = info.dwDoorNo.ToString();
            var door = db.Door.FirstOrDefault(d => d.Ip == alarmer.sDeviceIP && d.IndexCode == no);
            if (command != CHCNetSDK.COMM_ALARM_ACS || door == null) return false;
            if (info.dwMajor == CHCNetSDK.MAJOR_EVENT)
                db.DoorPassRecord.Add(new PersonTrackRecordResult { DoorCode = door.Code, DoorName = door.Name, UserCode = info.sEmployeeNo, UserName = info.sName, Direction = info.dwCardReaderNo == 1 ? "进" : "出", PassTime = info.struTime });
            else if (info.dwMajor == CHCNetSDK.MAJOR_ALARM)
                db.AlarmRecord.Add(new AlarmRecord { DeviceCode = door.Code, DeviceType = "门禁", Type = "门禁报警", Level = 1, Content = $"{door.Name}报警(0x{info.dwMinor:X})", AlarmTime = info.struTime });
            db.SaveChanges();
            return true;
        }
    }
}
