/*
 * Result models for the door services. DoorRow gives most rows an ID and a door code. Door info
 * builds up through inheritance, from DoorInfoResult to list, device status and detail results, so
 * a detail carries every field of the shorter forms.
 */
namespace Panda.Monitor.ApplicationCore;

public class DoorRow
{
    public int ID { get; set; }
    public string DoorCode { get; set; }
}

public class DoorUserResult : DoorRow
{
    public string UserCode { get; set; }
    public string UserName { get; set; }
}

public class PersonTrackRecordResult : DoorRow
{
    public string UserCode { get; set; }
    public string UserName { get; set; }
    public string Direction { get; set; }
    public DateTime PassTime { get; set; }
}

public class DoorStatusResult : DoorRow
{
    /// <summary>
    /// Uses the same numeric lock codes as DoorInfoResult.
    /// </summary>
    public int LockState { get; set; }
    public DateTime Time { get; set; }
}

public class DoorControlResult : DoorRow
{
    public int ControlType { get; set; }
    public string UserName { get; set; }
    public DateTime ControlTime { get; set; }
}

public class DoorDeviceBand : DoorRow
{
    public string DeviceCode { get; set; }
}

public class PersonTrackStaticsResult
{
    public string UserCode { get; set; }
    public string UserName { get; set; }
    public int Count { get; set; }
    public DateTime FirstTime { get; set; }
    public DateTime LastTime { get; set; }
}

public class OrganNameResult
{
    public int ID { get; set; }
    public string Name { get; set; }
}

public class CodeNameResult
{
    public string Code { get; set; }
    public string Name { get; set; }
}

public class UserInfoResult : CodeNameResult
{
}

public class AlarmRealTimeResult : AlarmRecord
{
    public string DoorName { get; set; }
}

// Platform: ISC or SDK; IndexCode: ISC door or SDK door number; LockState: 0 always open, 1 closed, 2 open, 3 always closed
public class DoorInfoResult
{
    public int ID { get; set; }
    public string Code { get; set; }
    public string Name { get; set; }
    public int UnitID { get; set; }
    public string Area { get; set; }
    public string RoomCode { get; set; }
    public string DeviceCode { get; set; }
    public string Brand { get; set; }
    public string Platform { get; set; }
    public string IndexCode { get; set; }
    public string Ip { get; set; }
    /// <summary>
    /// Defaults to 1, which is closed in the code list above, so a new record starts closed unless
    /// this is set.
    /// </summary>
    public int LockState { get; set; } = 1;
}

public class DoorListResult : DoorInfoResult
{
    public string UnitName { get; set; }
}

public class DeviceInfoResult : DoorListResult
{
    public bool OnLine { get; set; }
    public DateTime? LastPass { get; set; }
    /// <summary>
    /// Related devices, given as code and name pairs.
    /// </summary>
    public List<CodeNameResult> Devices { get; set; }
}

public class DoorDetailResult : DeviceInfoResult
{
}

public class DoorTreeResult
{
    public string Code { get; set; }
    public string Name { get; set; }
    /// <summary>
    /// Nests the same type, so a door tree can be any depth.
    /// </summary>
    public List<DoorTreeResult> Children { get; set; }
}

public class DoorBrandResult
{
    public int Total { get; set; }
    public List<ValueName> Brands { get; set; }
}

public class DoorNumResult
{
    public string Name { get; set; }
    public int Count { get; set; }
}

public class DoorAbilityResult
{
    /// <summary>
    /// One flag for each control action: open, close, always open and always close.
    /// </summary>
    public bool Open { get; set; }
    public bool Close { get; set; }
    public bool AlwaysOpen { get; set; }
    public bool AlwaysClose { get; set; }
}

/// <summary>
/// Reuses the DeviceTotal counters under another name.
/// </summary>
public class PandaAcsVms : DeviceTotal
{
}
