using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Common;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    /// <summary>
    /// 门禁配置、授权人员、设备绑定
    /// </summary>
    public partial class DoorService
    {
        public Task<List<DoorInfoResult>> GetDoorInfoByCode(CodeParam param) =>
            _db.Door.Where(d => d.Code == param.Code || d.DeviceCode == param.Code || d.RoomCode == param.Code).OrderBy(d => d.Code).ToListAsync();

        public Task<PagedList<DoorListResult>> GetDoorInfoList(QueryDoorInfoParam param) =>
            Task.FromResult(Doors<DeviceInfoResult>(param.Name, param.UnitID).Cast<DoorListResult>().ToPagedList(param.PageIndex, param.PageSize));

        public Task<DoorDetailResult> GetDoorDetailByCode(string code) =>
            Task.FromResult(Doors<DoorDetailResult>(code, null, true).FirstOrDefault(d => d.Code == code));

        public Task<List<CodeNameResult>> GetDoorListByCode(string Code) =>
            Task.FromResult(Controllers(_db.PandaDevice.Where(p => _db.Door.Any(d => d.RoomCode == Code && d.DeviceCode == p.Code))));

        public Task<List<DoorTreeResult>> GetDoorTree(QueryDoorTreeParam param)
        {
            var doors = Doors<DeviceInfoResult>(param.Name);
            var codes = doors.Select(d => d.RoomCode).ToList();
            var rooms = _db.PandaDevice.Where(p => codes.Contains(p.Code)).ToDictionary(p => p.Code, p => p.Name);
            return Task.FromResult(doors.GroupBy(d => (d.UnitID, d.UnitName)).Select(u => new DoorTreeResult
            {
                Code = u.Key.UnitID.ToString(), Name = u.Key.UnitName,
                Children = u.GroupBy(d => d.RoomCode ?? "").Select(r => new DoorTreeResult
                {
                    Code = r.Key, Name = rooms.GetValueOrDefault(r.Key),
                    Children = r.Select(d => new DoorTreeResult { Code = d.Code, Name = d.Name }).ToList()
                }).ToList()
            }).ToList());
        }

        public Task SaveDoorInfo(SaveDoorInfoParam param) => MultiSaveDoorInfo(new List<SaveDoorInfoParam> { param });

        public async Task MultiSaveDoorInfo(List<SaveDoorInfoParam> param)
        {
            foreach (var p in param)
            {
                var door = await _db.Door.FirstOrDefaultAsync(d => d.Code == p.Code);
                p.ID = door?.ID ?? 0;
                if (door == null) _db.Door.Add(Ext<DoorInfoResult>(p));
                else _db.Entry(door).CurrentValues.SetValues(p);
            }
            await _db.SaveChangesAsync();
        }

        public async Task DeleteDoorByCode(string code)
        {
            await _db.DoorUser.Where(u => u.DoorCode == code).ExecuteDeleteAsync();
            await _db.DoorDeviceBand.Where(b => b.DoorCode == code).ExecuteDeleteAsync();
            await _db.Door.Where(d => d.Code == code).ExecuteDeleteAsync();
        }

        public Task<PagedList<DoorUserResult>> GetDoorUserByCode(QueryDoorUserParam param) =>
            Task.FromResult(_db.DoorUser.Where(u => u.DoorCode == param.Code).OrderBy(u => u.UserCode).ToPagedList(param.PageIndex, param.PageSize));

        public async Task SaveDoorUser(SaveDoorUserParam param)
        {
            var have = _db.DoorUser.Where(u => u.DoorCode == param.DoorCode).Select(u => u.UserCode);
            _db.DoorUser.AddRange(_db.PandaUser.Where(u => param.UserIDs.Contains(u.ID) && !have.Contains(u.Account)).ToList()
                .Select(u => new DoorUserResult { DoorCode = param.DoorCode, UserCode = u.Account, UserName = u.Name }));
            await _db.SaveChangesAsync();
        }

        public async Task DeleteDoorUserByCodes(string codes)
        {
            var ids = codes.Split(',').Select(int.Parse).ToList();
            await _db.DoorUser.Where(u => ids.Contains(u.ID)).ExecuteDeleteAsync();
        }

        public async Task BandDoorDevice(BandDoorDeviceParam param)
        {
            var have = _db.DoorDeviceBand.Where(b => b.DoorCode == param.DoorCode).Select(b => b.DeviceCode).ToList();
            _db.DoorDeviceBand.AddRange(param.DeviceCodes.Except(have).Select(c => new DoorDeviceBand { DoorCode = param.DoorCode, DeviceCode = c }));
            await _db.SaveChangesAsync();
        }

        public Task DeleteDeviceDoorBand(BandDoorDeviceParam param) =>
            _db.DoorDeviceBand.Where(b => b.DoorCode == param.DoorCode && param.DeviceCodes.Contains(b.DeviceCode)).ExecuteDeleteAsync();
    }
}
