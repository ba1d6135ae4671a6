/*
 * Waterworks loss query and result. The inflow and outflow sensor names have fixed defaults, so
 * callers set them only to read other sensors.
 */
namespace Panda.Monitor.ApplicationCore;

public class Q_WaterWorks : DateScope
{
    public string InFlowName { get; set; } = "进水累计流量";
    public string OutFlowName { get; set; } = "出水累计流量";
}

public class WaterLoss
{
    public double InWater { get; set; }
    public double OutWater { get; set; }
    public double Loss { get; set; }
    public double LossRate { get; set; }
}
