/*
 * Leakage figures overall and per device. The per-device form adds a code and name to the same
 * three values.
 */
namespace Panda.Monitor.ApplicationCore;

public class TotalLeakage
{
    public double Supply { get; set; }
    public double NightFlow { get; set; }
    public double LeakageRate { get; set; }
}

public class LeakageData : TotalLeakage
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
}
