/*
 * Declares device map tips, real-time device info and run-log history lookups, all awaited.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IFenmeViaService
{
    Task<List<DeviceTypeInfo>> GetMapTipInfo(string theme, string user);
    Task<ResultDevice> DeviceRealInfoNew(Q_DeviceRealInfo query);
    Task<List<PagedList<EquipmentData>>> GetRunLogHistorys(List<Q_DeviceReport> querys);
}
