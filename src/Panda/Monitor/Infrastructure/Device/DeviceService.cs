using System.Net.Http;

namespace Panda.Monitor.Infrastructure;

/// <summary>
/// 设备服务（按业务拆分为多个partial文件）
/// </summary>
public partial class DeviceService : IDeviceService
{
    private readonly BaseDBContext _db;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICacheService _cache;

    public DeviceService(BaseDBContext db, IHttpClientFactory httpClientFactory, ICacheService cache)
    {
        _db = db;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
    }
}
