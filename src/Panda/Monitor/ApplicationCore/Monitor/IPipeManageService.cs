/*
 * Pipe pressure queries: real-time info returned untyped as object, statistics by band, and a
 * paged statistics list.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IPipeManageService
{
    Task<object> GetRealPressureInfo(Q_Pressure query);
    Task<List<PressureStaticResult>> GetRealPressureStaticResult(RealPressureParam query);
    Task<PagedList<PressureStaticM>> GetPressureStaticList(Q_PressureStatic q);
}
