/*
 * Contract that returns MinDatas for one device type and sensor over a date range, with user
 * scoping.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IBIService
{
    Task<MinDatas> GetNigitMinDatas(string deviceType, string sensorName, DateTime dateFrom, DateTime dateTo, int userID, bool userAccess);
}
