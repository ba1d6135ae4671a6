/*
 * Holds the database context and HTTP client factory that the DeviceManageService partial parts
 * share, set once in the constructor.
 */
using System.Net.Http;

namespace Panda.Monitor.Infrastructure;

public partial class DeviceManageService : IDeviceManageService
{
    private readonly BaseDBContext _db;
    private readonly IHttpClientFactory _httpClientFactory;

    public DeviceManageService(BaseDBContext db, IHttpClientFactory httpClientFactory)
    {
        _db = db;
        _httpClientFactory = httpClientFactory;
    }
}
