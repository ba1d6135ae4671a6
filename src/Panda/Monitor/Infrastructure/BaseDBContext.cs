/*
 * Defines the shared EF Core context and two small services: one creates the schema on demand and
 * one wraps the in-process memory cache. Model building is handed to a partial method so that a
 * feature file can add configuration and seed data.
 */
using Microsoft.Extensions.Caching.Memory;

namespace Panda.Monitor.Infrastructure;

/// <summary>
/// 数据库上下文（各业务以partial文件追加自己的表）
/// </summary>
public partial class BaseDBContext : DbContext
{
    public BaseDBContext(DbContextOptions<BaseDBContext> options) : base(options)
    {
    }

    public DbSet<PandaDevice> PandaDevice { get; set; }
    public DbSet<IotDeviceTypeConfig> IotDeviceTypeConfig { get; set; }
    public DbSet<DeviceSensor> DeviceSensor { get; set; }
    public DbSet<SensorHistory> SensorHistory { get; set; }
    public DbSet<AlarmRecord> AlarmRecord { get; set; }
    public DbSet<PandaUser> PandaUser { get; set; }
    public DbSet<DeviceAccessGroup> DeviceAccessGroup { get; set; }
    public DbSet<DeviceAccessUser> DeviceAccessUser { get; set; }
    public DbSet<DeviceAccessDevice> DeviceAccessDevice { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder) => OnModelCreatingPartial(modelBuilder);

    /// <summary>
    /// C# allows only one implementing declaration. It is the one in the city-water context that
    /// seeds the standards, so any further model configuration has to go there.
    /// </summary>
    partial void OnModelCreatingPartial(ModelBuilder b);
}

public class DbUpdateService : IDbUpdateService
{
    private readonly BaseDBContext _db;

    public DbUpdateService(BaseDBContext db) => _db = db;

    /// <summary>
    /// EnsureCreated builds the schema only when the database does not exist. It does not change an
    /// existing one.
    /// </summary>
    public void DataBaseUpgrade() => _db.Database.EnsureCreated();
}

public class CacheService : ICacheService
{
    private readonly IMemoryCache _cache;

    public CacheService(IMemoryCache cache) => _cache = cache;

    /// <summary>
    /// Returns the type's default when the key is absent.
    /// </summary>
    public T Get<T>(string key) => _cache.Get<T>(key);

    /// <summary>
    /// No expiration is set, so entries stay until the cache evicts them.
    /// </summary>
    public void Set(string key, object value) => _cache.Set(key, value);
}
