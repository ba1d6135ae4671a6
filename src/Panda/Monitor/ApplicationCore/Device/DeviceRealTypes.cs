/*
 * Live device views built on PandaDevice. NDevice adds online state, last time, alarm count and
 * sensor values, and several types derive from it without adding members. DeviceTreeModel nests
 * children of its own type, and DeviceSensorValue adds bounds and an over-limit flag to a sensor
 * reading.
 */
namespace Panda.Monitor.ApplicationCore;

public class NDevice : PandaDevice
{
    public bool Online { get; set; }
    public DateTime? LastTime { get; set; }
    public int AlarmCount { get; set; }
    public List<SensorValueModel> Sensors { get; set; }
}

public class DeviceTreeModel : NDevice
{
    /// <summary>
    /// Children uses the same type, so nesting has no fixed depth.
    /// </summary>
    public List<DeviceTreeModel> Children { get; set; }
}

public class DeviceInfo : NDevice { }
public class DeviceSensorData : NDevice { }
public class DeviceState : NDevice { }
public class DeviceListModel : NDevice { }
public class DeviceInfoModel : NDevice { }

public class DeviceOnLineStat : DeviceTotal { }

public class SensorValueModel : DeviceSensor { }

public class DeviceSensorValue : SensorValueModel
{
    public double? MinValue { get; set; }
    public double? MaxValue { get; set; }
    public bool IsOver { get; set; }
}

public class DeviceSensorDataAnalysis
{
    public string DeviceCode { get; set; }
    public string DeviceName { get; set; }
    public string SensorName { get; set; }
    public double? Status { get; set; }
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
    public double Duration { get; set; }
}
