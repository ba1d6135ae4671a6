/*
 * Sensor data per device with minimum, maximum and average, collected into a single result.
 */
namespace Panda.Monitor.ApplicationCore;

public class MinDatas
{
    public List<MinData> Devices { get; set; }
}

public class MinData : SensorsDataModel
{
    public string DeviceName { get; set; }
    public double? Min { get; set; }
    public double? Max { get; set; }
    public double? Avg { get; set; }
}
