/*
 * Returns waterworks water loss for the query's device type and date range.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IWaterWorksService
{
    Task<WaterLoss> GetWaterLossStatic(Q_WaterWorks q);
}
