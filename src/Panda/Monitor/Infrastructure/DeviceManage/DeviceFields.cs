/*
 * Resolves device ledger column names to PandaDevice properties by reflection, trimmed and
 * ignoring case, so callers can read and write fields by name. Field and List throw on an unknown
 * name, and Set converts a value to the property's type.
 */
using System.Reflection;

namespace Panda.Monitor.Infrastructure;

// 按名称选取设备台账字段，名称不进入SQL
public static class DeviceFields
{
    public static readonly PropertyInfo[] All = typeof(PandaDevice).GetProperties();

    public static PropertyInfo Find(string name) => All.FirstOrDefault(p => p.Name.Equals(name?.Trim(), StringComparison.OrdinalIgnoreCase));

    public static PropertyInfo Field(string name) => Find(name) ?? throw new Exception($"未知字段{name}");

    public static PropertyInfo[] List(string fields) => fields == null ? All : fields.Split(',').Select(Field).ToArray();

    /// <summary>
    /// Null or an empty string clears the field; nullable properties convert to their underlying
    /// type.
    /// </summary>
    public static void Set(object row, PropertyInfo p, object value) =>
        p.SetValue(row, value == null || value as string == "" ? null : Convert.ChangeType(value, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));

    public static T With<T>(this T row, Action<T> set)
    {
        set(row);
        return row;
    }
}
