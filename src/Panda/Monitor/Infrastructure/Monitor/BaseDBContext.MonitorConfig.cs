/*
 * Extends the shared EF Core context with the monitor configuration tables and three helpers: Save
 * and RemoveWhere persist their changes in one SaveChangesAsync call, Quotas joins indicator
 * configs to point address entries, and As copies properties onto a new object.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<DeviceIndicatorConfig> DeviceIndicatorConfig { get; set; }
    public DbSet<StationAttention> StationAttention { get; set; }
    public DbSet<DeviceMonitorConfig> DeviceMonitorConfig { get; set; }
    public DbSet<BussinessConf> BussinessConf { get; set; }
    public DbSet<ScadaSensorType> ScadaSensorType { get; set; }
    public DbSet<PointAddressEntry> PointAddressEntry { get; set; }

    /// <summary>
    /// UpdateRange tracks each row as Modified, or as Added when its store-generated key is unset,
    /// so one call serves both insert and update.
    /// </summary>
    public Task<int> Save(params object[] rows)
    {
        UpdateRange(rows);
        return SaveChangesAsync();
    }

    // MariaDB rejects ExecuteDelete's alias syntax
    public Task<int> RemoveWhere(params IQueryable<object>[] rows)
    {
        foreach (var r in rows) RemoveRange(r);
        return SaveChangesAsync();
    }

    /// <summary>
    /// This is a left join. With versionID &lt;= 0 every config of the type is kept and TagName may
    /// be null; with a positive version, a config with no entry for that version is dropped.
    /// </summary>
    public IQueryable<T> Quotas<T>(string deviceType, int versionID, bool controlOnly) where T : Quota, new() =>
        from c in DeviceIndicatorConfig
        where c.DeviceType == deviceType && (!controlOnly || c.IsControl)
        join e in PointAddressEntry.Where(e => e.VersionID == versionID) on c.Name equals e.SensorName into es
        from e in es.DefaultIfEmpty()
        where versionID <= 0 || e != null
        orderby c.SortIndex
        select new T { ID = c.ID, DeviceType = c.DeviceType, Name = c.Name, Unit = c.Unit, Type = c.Type, MinValue = c.MinValue,
            MaxValue = c.MaxValue, IsControl = c.IsControl, SortIndex = c.SortIndex, TagName = e.TagName };
}

public static class RowExtensions
{
    public static T As<T>(this object row) where T : new()
    {
        var t = new T();
        // This is a shallow copy: reference-typed values are shared with the source row.
        foreach (var p in row.GetType().GetProperties().Where(p => p.CanWrite)) p.SetValue(t, p.GetValue(row));
        return t;
    }
}
