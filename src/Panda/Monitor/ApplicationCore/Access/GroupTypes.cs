namespace Panda.Monitor.ApplicationCore
{
    public class GroupInfo : DeviceAccessGroup { }

    public class DeviceModel : PandaDevice { }

    public class UserGroup { }

    public class DeviceGroup { }
}
