namespace Panda.Monitor.ApplicationCore
{
    public class UserList : PandaUser { }

    public class GroupDeviceInfo : PandaDevice { }

    public class GroupDeviceInfoAll { }

    public class DeviceGroupNum { }

    public class DeviceTypeNum { }
}
