/*
 * Declares door platform parameter and result types that have no members here.
 */
namespace Panda.Monitor.ApplicationCore;

public class ISCHostParam
{
}

public class HKISC_AccessListResult
{
}

public class ISCDeviceInfo
{
}

public class ISCDoorInfo
{
}

public class StatusInfo
{
}

public class DeviceBasicData
{
}
