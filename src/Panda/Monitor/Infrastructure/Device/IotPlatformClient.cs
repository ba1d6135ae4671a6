/*
 * Calls the IoT platform's HTTP API, whose base address comes from the IotPlatformUrl setting, to
 * list devices with history, read one device's sensor history and request a statistics recompute.
 * Each call creates a client from the factory.
 */
using System.Net.Http;
using System.Net.Http.Json;

namespace Panda.Monitor.Infrastructure;

public static class IotPlatformClient
{
    static string Url(string path) => ConfigHelper.Get("IotPlatformUrl") + path;

    public static Task<HashSet<string>> Devices(IHttpClientFactory f) => f.CreateClient().GetFromJsonAsync<HashSet<string>>(Url("/history/devices"));

    /// <summary>
    /// Sensor names are joined with commas and escaped, a null list sends an empty name list, and
    /// times use the sortable s format.
    /// </summary>
    public static Task<List<SensorHistory>> History(IHttpClientFactory f, string code, IEnumerable<string> sensors, DateTime from, DateTime to) =>
        f.CreateClient().GetFromJsonAsync<List<SensorHistory>>(Url($"/history/data?deviceCode={Uri.EscapeDataString(code)}&sensorNames={Uri.EscapeDataString(string.Join(",", sensors ?? []))}&from={from:s}&to={to:s}"));

    // null on success, else the platform's reason
    public static async Task<string> Recompute(IHttpClientFactory f, DateTime from, DateTime to, string deviceType, string deviceCode)
    {
        var r = await f.CreateClient().PostAsJsonAsync(Url("/statistics/recompute"), new { startTime = from, endTime = to, deviceType, deviceCode });
        return r.IsSuccessStatusCode ? null : await r.Content.ReadAsStringAsync();
    }
}
