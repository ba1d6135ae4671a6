/*
 * Reports the IsInfluxdbApi setting, false when absent or unparsable, and serves station series by
 * handing platform history loading to HistoryData.Station.
 */
namespace Panda.Monitor.Infrastructure;

public partial class DeviceManageService
{
    public Task<bool> IsInfluxdbApiStr() => Task.FromResult(bool.TryParse(ConfigHelper.Get("IsInfluxdbApi"), out var b) && b);

    public Task<List<SensorsDataModel>> GetSensorsDataForStation(IotSensorsStationSearch search) =>
        _db.Station<SensorsDataModel>(search, (c, n, f, t) => IotPlatformClient.History(_httpClientFactory, c, n, f, t));
}
