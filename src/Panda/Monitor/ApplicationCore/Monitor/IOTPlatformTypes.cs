/*
 * Device control models: a device with its sensors, and control permission rows tied to a group or
 * a user and a sensor.
 */
namespace Panda.Monitor.ApplicationCore;

public class DeviceControlInfo : PandaDevice
{
    public List<DeviceSensor> Sensors { get; set; }
}

public class TypeInfo : DeviceGroupNum { }

public class ControllerRole : ControllerConf { }

public class ControllerConf : DeviceRow
{
    /// <summary>
    /// Both are nullable, so a row can name a group, a user, or neither.
    /// </summary>
    public int? GroupID { get; set; }
    public int? UserID { get; set; }
    public string SensorName { get; set; }
    public string CreatPeople { get; set; }
    public string EditPeople { get; set; }
}
