namespace Panda.Monitor.ApplicationCore
{
    public class IotDevices
    {
    }

    public class PlatformSum
    {
    }

    public class VmsLog
    {
    }

    public class VmsDevices
    {
    }

    public class PerformaceMonitor
    {
    }

    public class DeviceReceiveLog
    {
    }

    public class LogSelect
    {
    }
}
