/*
 * Reports which lock commands a door accepts from its database row, while each door platform or
 * controller SDK call throws NotSupportedException.
 */
namespace Panda.Monitor.Infrastructure;

// Not done yet: the calls to Hikvision's ISC platform and the door controllers' SDK answer an error
public partial class DoorService
{
    static Exception NotConnected => new NotSupportedException("门禁平台尚未接入");

    // ISC doors can take every command but the current lock state
    public Task<DoorAbilityResult> GetDoorAbilityAsync(string code)
    {
        // Throws when no door has this code; if codes repeat, the first match decides.
        var d = db.Door.FirstOrDefault(d => d.Code == code) ?? throw new Exception("门禁不存在！");
        // A command is offered only to ISC doors not already in that state: an ISC door with
        // LockState 2 gets Open false and the other three true.
        bool Can(int s) => d.Platform == "ISC" && d.LockState != s;
        return Task.FromResult(new DoorAbilityResult { AlwaysOpen = Can(0), Close = Can(1), Open = Can(2), AlwaysClose = Can(3) });
    }

    /// <summary>
    /// These methods are not async, so the exception is thrown at the call itself rather than from
    /// an awaited task.
    /// </summary>
    public Task ControlDoorAsync(DoorControlParam p) => throw NotConnected;

    public Task<string> SyncDoorPerson() => throw NotConnected;

    public Task<List<HKISC_AccessListResult>> GetHKISCAccessList(ISCHostParam p) => throw NotConnected;

    public Task<List<ISCDeviceInfo>> GetISCDeviceList(ISCHostParam p) => throw NotConnected;

    public Task<List<ISCDoorInfo>> GetISCDoorList(ISCHostParam p) => throw NotConnected;

    public Task<List<StatusInfo>> GetISCDoorStatus(ISCHostParam p) => throw NotConnected;

    public Task<DeviceBasicData> GetYSDeviceInfo(string ip) => throw NotConnected;

    public Task<int> HKSDKDeviceLogin(string ip, string port, string user, string pass) => throw NotConnected;

    public Task<bool> HKSDKSetAlarm(string ip) => throw NotConnected;

    public Task<bool> HKSDKDeleteDevice(string ip) => throw NotConnected;
}
