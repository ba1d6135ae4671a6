namespace Panda.Monitor.ApplicationCore
{
    public class DeviceParam { }

    public class DeviceManageModel : PandaDevice { }

    public class AbnormalDevice { }

    public class DeviceDetailInfo { }

    public class FieldValues { }
}
