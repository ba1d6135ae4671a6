/*
 * Receives the database context, HTTP client factory and cache by constructor injection and keeps
 * them in read-only fields for the alarm service's methods.
 */
using System.Net.Http;

namespace Panda.Monitor.Infrastructure;

public partial class AlarmService : IAlarmService
{
    private readonly BaseDBContext _db;
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly ICacheService _cache;

    public AlarmService(BaseDBContext db, IHttpClientFactory httpClientFactory, ICacheService cache)
    {
        _db = db;
        _httpClientFactory = httpClientFactory;
        _cache = cache;
    }
}
