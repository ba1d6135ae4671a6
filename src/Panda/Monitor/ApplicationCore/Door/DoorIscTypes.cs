namespace Panda.Monitor.ApplicationCore;

public class ISCHostParam
{
    public string Host { get; set; }
    public string AppKey { get; set; }
    public string AppSecret { get; set; }
}

public class HKISC_AccessListResult
{
    public string PrivilegeGroupId { get; set; }
    public string PrivilegeGroupName { get; set; }
}

public class ISCDeviceInfo
{
    public string AcsDevIndexCode { get; set; }
    public string AcsDevName { get; set; }
    public string AcsDevIp { get; set; }
}

public class ISCDoorInfo
{
    public string DoorIndexCode { get; set; }
    public string DoorName { get; set; }
    public string AcsDevIndexCode { get; set; }
}

public class StatusInfo
{
    public string DoorIndexCode { get; set; }
    public int DoorState { get; set; }
}

public class DeviceBasicData
{
    public string Model { get; set; }
    public string SerialNumber { get; set; }
    public string FirmwareVersion { get; set; }
}
