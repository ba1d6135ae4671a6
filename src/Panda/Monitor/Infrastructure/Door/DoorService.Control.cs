using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 门禁控制、人员下发与海康ISC平台
    /// </summary>
    public partial class DoorService
    {
        private static readonly string[] Commands = { "常开", "关门", "开门", "常闭" };

        /// <summary>
        /// ISC平台的门禁可做与当前锁状态（0常开 1关 2开 3常闭）不同的控制
        /// </summary>
        public Task<DoorAbilityResult> GetDoorAbilityAsync(string Code)
        {
            var door = Door(Code);
            bool Can(int state) => door.Platform == "ISC" && door.LockState != state;
            return Task.FromResult(new DoorAbilityResult { AlwaysOpen = Can(0), Close = Can(1), Open = Can(2), AlwaysClose = Can(3) });
        }

        public async Task ControlDoorAsync(DoorControlParam param)
        {
            var door = Door(param.Code);
            var result = (await IscClient.Post(IscClient.FromSettings(), "/api/acs/v1/door/doControl", new { doorIndexCodes = new[] { door.IndexCode }, controlType = param.ControlType }))[0];
            if (result.GetProperty("controlResultCode").GetInt32() != 0) throw new Exception(result.GetProperty("controlResultDesc").GetString());
            var now = DateTime.Now;
            door.LockState = param.ControlType;
            _db.DoorStatus.Add(new DoorStatusResult { DoorCode = door.Code, LockState = param.ControlType, Time = now });
            _db.DoorControlLog.Add(new DoorControlResult { DoorCode = door.Code, DoorName = door.Name, ControlType = param.ControlType, UserName = param.UserName, ControlTime = now });
            _db.RemoteOperationLog.Add(new RemoteOperationLog { DeviceCode = door.Code, Content = $"{door.Name}{Commands[param.ControlType]}", UserName = param.UserName, OperateTime = now });
            await _db.SaveChangesAsync();
        }

        public async Task<string> SyncDoorPerson()
        {
            var persons = (from u in _db.DoorUser join d in _db.Door on u.DoorCode equals d.Code where d.Platform == "ISC" select new { u.UserCode, u.UserName }).Distinct().ToList();
            var data = await IscClient.Post(IscClient.FromSettings(), "/api/resource/v1/person/batch/add",
                persons.Select(p => new { clientId = p.UserCode, personId = p.UserCode, personName = p.UserName }));
            return $"下发{persons.Count}人，失败{data.GetProperty("failures").GetArrayLength()}人";
        }

        public Task<List<HKISC_AccessListResult>> GetHKISCAccessList(ISCHostParam param) => IscClient.List<HKISC_AccessListResult>(param, "/api/acs/v1/privilege/group");

        public Task<List<ISCDeviceInfo>> GetISCDeviceList(ISCHostParam param) => IscClient.List<ISCDeviceInfo>(param, "/api/resource/v1/acsDevice/acsDeviceList");

        public Task<List<ISCDoorInfo>> GetISCDoorList(ISCHostParam param) => IscClient.List<ISCDoorInfo>(param, "/api/resource/v1/acsDoor/acsDoorList");

        public async Task<List<StatusInfo>> GetISCDoorStatus(ISCHostParam param)
        {
            var codes = (await GetISCDoorList(param)).Select(d => d.DoorIndexCode);
            return await IscClient.List<StatusInfo>(param, "/api/acs/v1/door/states", "authDoorList", new { doorIndexCodes = codes });
        }
    }
}
