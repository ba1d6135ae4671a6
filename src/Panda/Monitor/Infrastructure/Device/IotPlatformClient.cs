using System.Net.Http;
using System.Net.Http.Json;

namespace Panda.Monitor.Infrastructure;

public static class IotPlatformClient
{
    static HttpClient Client(IHttpClientFactory f)
    {
        var c = f.CreateClient();
        c.BaseAddress = new Uri(ConfigHelper.Get("IotPlatformUrl"));
        return c;
    }

    public static Task<HashSet<string>> Devices(IHttpClientFactory f) => Client(f).GetFromJsonAsync<HashSet<string>>("/history/devices");

    public static Task<List<SensorHistory>> History(IHttpClientFactory f, string code, IEnumerable<string> sensors, DateTime from, DateTime to) =>
        Client(f).GetFromJsonAsync<List<SensorHistory>>($"/history/data?deviceCode={Uri.EscapeDataString(code)}&sensorNames={Uri.EscapeDataString(string.Join(",", sensors ?? new string[0]))}&from={from:s}&to={to:s}");

    // null on success, else the platform's reason
    public static async Task<string> Recompute(IHttpClientFactory f, DateTime from, DateTime to, string deviceType, string deviceCode)
    {
        var r = await Client(f).PostAsJsonAsync("/statistics/recompute", new { startTime = from, endTime = to, deviceType, deviceCode });
        return r.IsSuccessStatusCode ? null : await r.Content.ReadAsStringAsync();
    }
}
