/*
 * Decides which devices a user may see and whether devices are online. Visibility goes through
 * access groups. A device is online when its newest sensor time falls within the OfflineMinutes
 * setting, which is 30 when unset or unparsable.
 */
namespace Panda.Monitor.Infrastructure;

/// <summary>
/// 数据权限与在线判断
/// </summary>
public static class DeviceScope
{
    public static int OfflineMinutes => int.TryParse(ConfigHelper.Get("OfflineMinutes"), out var m) ? m : 30;

    /// <summary>
    /// 用户可见的设备：userAccess且userID大于0时仅其权限组内设备，否则全部
    /// </summary>
    public static IQueryable<PandaDevice> VisibleDevices(this BaseDBContext db, int userID, bool userAccess)
    {
        if (!userAccess || userID <= 0) return db.PandaDevice;
        var codes = from u in db.DeviceAccessUser
                    join d in db.DeviceAccessDevice on u.GroupID equals d.GroupID
                    where u.UserID == userID
                    select d.DeviceCode;
        // The access codes stay a query, so the filter runs in the database.
        return db.PandaDevice.Where(p => codes.Contains(p.Code));
    }

    /// <summary>
    /// With 30 minutes, a last reading 31 minutes ago is offline, and a device with no reading is
    /// offline.
    /// </summary>
    public static bool IsOnline(DateTime? lastTime) => lastTime.HasValue && lastTime.Value >= DateTime.Now.AddMinutes(-OfflineMinutes);

    public static Dictionary<string, DateTime?> LastTimes(this BaseDBContext db, IEnumerable<string> codes)
    {
        var list = codes.Distinct().ToList();
        // Devices without sensor rows are absent here, so OnlineCodes treats them as offline.
        return db.DeviceSensor.Where(s => list.Contains(s.DeviceCode)).GroupBy(s => s.DeviceCode)
            .Select(g => new { g.Key, Time = g.Max(s => s.Time) }).ToDictionary(g => g.Key, g => g.Time);
    }

    public static HashSet<string> OnlineCodes(this BaseDBContext db, IEnumerable<string> codes) =>
        db.LastTimes(codes).Where(p => IsOnline(p.Value)).Select(p => p.Key).ToHashSet();
}
