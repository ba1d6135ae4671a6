/*
 * Mobile queries: paged indicator values per device, status totals, and paged alarm counts by
 * area.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IMobileDeviceService
{
    Task<PagedList<IndicatorDevice>> RealIndicatorDevice(Q_RealIndicator query);
    Task<DeviceTotal> DeviceStatusStatics(IndicatorStatusStatic search);
    Task<PagedList<AlarmStatic>> GetAlarmStatic(Q_AlarmStatic query);
}
