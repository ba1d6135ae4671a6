/*
 * Adds to the partial device management interface a backend check and a query for sensor data
 * across stations.
 */
namespace Panda.Monitor.ApplicationCore;

public partial interface IDeviceManageService
{
    Task<bool> IsInfluxdbApiStr();
    Task<List<SensorsDataModel>> GetSensorsDataForStation(IotSensorsStationSearch search);
}
