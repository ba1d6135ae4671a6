namespace Panda.Monitor.ApplicationCore
{
    public class DeviceTypeInfo { }

    public class ResultDevice { }
}
