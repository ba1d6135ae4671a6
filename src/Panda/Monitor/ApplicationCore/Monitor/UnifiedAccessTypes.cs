/*
 * Unified access overview models: device totals with online and offline counts, a breakdown by
 * type, platform counts, receive logs and their filter choices, and a snapshot of resource usage.
 */
namespace Panda.Monitor.ApplicationCore;

public class IotDevices : VmsDevices
{
    /// <summary>
    /// Inherits its own totals from VmsDevices and lists totals per type in the same shape.
    /// </summary>
    public List<VmsDevices> Types { get; set; }
}

public class PlatformSum
{
    public int Devices { get; set; }
    public int Indicators { get; set; }
    public int TodayValues { get; set; }
}

public class VmsLog : DeviceReceiveLog
{
    public string DeviceName { get; set; }
}

public class VmsDevices
{
    public string Type { get; set; }
    public int Total { get; set; }
    public int Online { get; set; }
    public int Offline { get; set; }
}

public class PerformaceMonitor
{
    public double Cpu { get; set; }
    public double MemoryTotal { get; set; }
    public double MemoryUsed { get; set; }
    public double DiskTotal { get; set; }
    public double DiskUsed { get; set; }
}

public class DeviceReceiveLog
{
    public int ID { get; set; }
    public string DeviceCode { get; set; }
    public string Type { get; set; }
    public string Subclass { get; set; }
    public string Content { get; set; }
    public DateTime Time { get; set; }
}

public class LogSelect
{
    public string Type { get; set; }
    /// <summary>
    /// Each type lists its subclasses, matching the type and subclass filters of the receive log
    /// query.
    /// </summary>
    public List<string> Subclasses { get; set; }
}
