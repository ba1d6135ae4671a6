/*
 * Holds the database context and HTTP client factory that the DeviceService partial parts share,
 * both set once by the constructor.
 */
using System.Net.Http;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceService : IDeviceService
{
    private readonly BaseDBContext _db;
    private readonly IHttpClientFactory _httpClientFactory;

    public DeviceService(BaseDBContext db, IHttpClientFactory httpClientFactory)
    {
        _db = db;
        _httpClientFactory = httpClientFactory;
    }
}
