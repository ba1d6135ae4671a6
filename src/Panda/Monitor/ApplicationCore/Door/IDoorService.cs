/*
 * Door access service contract, grouped by purpose: person track statistics and records,
 * organisation and user lists, status statistics, real-time alarms and status, door create, read,
 * update and delete with device and user bindings, trees and brand counts, and then calls to the
 * ISC platform and SDK devices.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IDoorService
{
    Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList(QueryPersonTrackParam param);
    Task<List<PersonTrackRecordResult>> GetPersonTrackRecord(QueryPersonTrackRecordParam param);

    Task<List<OrganNameResult>> GetMenJinOrganName();
    Task<List<UserInfoResult>> GetMenJinUserInfoResult();

    Task<DeviceTotal> DoorStatisAnalysis(QueryStaticsParam param);

    Task<List<ValueName>> GetDoorAlarmRealLevelInfo(List<string> deviceCodes);
    Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime(AlarmRealTimeParam param);
    Task<PagedList<DeviceInfoResult>> GetDoorRealInfo(DeviceRealInfoParam param);
    Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew(DeviceRealInfoParam param);
    Task<List<DoorStatusResult>> GetDoorStatusData(DoorStatusParam param);

    Task<List<DoorInfoResult>> GetDoorInfoByCode(CodeParam param);
    Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog(QueryRecodeParam param);
    Task<PagedList<DoorControlResult>> GetDoorControlLog(QueryRecodeParam param);
    Task<List<CodeNameResult>> GetDoorListByCode(string Code);
    Task<PagedList<DoorListResult>> GetDoorInfoList(QueryDoorInfoParam param);
    Task<DoorDetailResult> GetDoorDetailByCode(string code);
    /// <summary>
    /// SaveDoorInfo takes one door, and MultiSaveDoorInfo takes several in one call.
    /// </summary>
    Task SaveDoorInfo(SaveDoorInfoParam param);
    Task MultiSaveDoorInfo(List<SaveDoorInfoParam> param);
    Task DeleteDoorByCode(string code);
    Task<PagedList<DoorUserResult>> GetDoorUserByCode(QueryDoorUserParam param);
    Task BandDoorDevice(BandDoorDeviceParam param);
    Task DeleteDeviceDoorBand(BandDoorDeviceParam param);
    Task SaveDoorUser(SaveDoorUserParam param);
    /// <summary>
    /// Takes the codes as one string, unlike the list parameters used elsewhere.
    /// </summary>
    Task DeleteDoorUserByCodes(string codes);
    Task<List<DoorTreeResult>> GetDoorTree(QueryDoorTreeParam param);

    Task<DoorBrandResult> GetBoorBrandStatic(QueryStaticsParam param);
    Task<List<DoorNumResult>> GetDoorNumList(QueryDoorNumParam param);

    Task<DoorAbilityResult> GetDoorAbilityAsync(string Code);
    Task<List<HKISC_AccessListResult>> GetHKISCAccessList(ISCHostParam param);
    Task ControlDoorAsync(DoorControlParam param);
    Task<string> SyncDoorPerson();

    Task<List<ISCDeviceInfo>> GetISCDeviceList(ISCHostParam param);
    Task<List<ISCDoorInfo>> GetISCDoorList(ISCHostParam param);
    Task<List<StatusInfo>> GetISCDoorStatus(ISCHostParam param);
    Task<DeviceBasicData> GetYSDeviceInfo(string ip);
    /// <summary>
    /// Login takes its connection details as strings and returns an int. SetAlarm and DeleteDevice
    /// identify the device by IP alone.
    /// </summary>
    Task<int> HKSDKDeviceLogin(string ip, string port, string user, string pass);
    Task<bool> HKSDKSetAlarm(string ip);
    Task<bool> HKSDKDeleteDevice(string ip);

    /// <summary>
    /// Takes a user ID and an access flag, the same pattern as the other device summary methods.
    /// </summary>
    Task<PandaAcsVms> GetACSDevieSum(int userID, bool userAccess);
}
