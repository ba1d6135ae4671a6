namespace Panda.Monitor.ApplicationCore;

public class UserList : PandaUser { }

public class GroupDeviceInfo : PandaDevice
{
    public bool Online { get; set; }
}

public class GroupDeviceInfoAll
{
    public int OnlineCount { get; set; }
    public int OfflineCount { get; set; }
    public PagedList<GroupDeviceInfo> Devices { get; set; }
}

public class DeviceGroupNum
{
    public string Name { get; set; }
    public int Count { get; set; }
}

public class DeviceTypeNum : DeviceGroupNum { }
