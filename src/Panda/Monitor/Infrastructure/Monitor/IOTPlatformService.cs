/*
 * Serves the device control views: it lists controllable devices with their current control
 * values, counts control indicators by type, and reads and saves control rights. ControlPage is
 * the shared pager and is given a per-device function that yields that device's control indicator
 * names. SaveRight writes the right and a remote operation log entry in one save.
 */
namespace Panda.Monitor.Infrastructure;

public class IOTPlatformService(BaseDBContext db) : IIOTPlatformService
{
    public async Task<PagedList<DeviceControlInfo>> DeviceControlList(string accountTypes, string controlType, string queryWhere, int pageIndex, int pageSize, int userID, bool userAccess)
    {
        var types = accountTypes.Split(',');
        // Control indicator configs for the account's types are loaded into memory once; a null
        // controlType keeps every type.
        var cfg = await db.DeviceIndicatorConfig.Where(c => c.IsControl && types.Contains(c.DeviceType) && (controlType == null || c.Type == controlType)).ToListAsync();
        return ControlPage<DeviceControlInfo>(db, db.Devices(null, userID, userAccess, queryWhere).Where(d => types.Contains(d.DeviceType)), pageIndex, pageSize,
            d => cfg.Where(c => c.DeviceType == d.DeviceType).Select(c => c.Name));
    }

    public Task<List<TypeInfo>> GetControlList(string typeName) => db.DeviceIndicatorConfig.Where(c => c.IsControl && (typeName == null || c.Type.Contains(typeName)))
        .GroupBy(c => c.Type).Select(g => new TypeInfo { Name = g.Key, Count = g.Count() }).ToListAsync();

    public Task<List<ControllerRole>> GetControlRole(int? UserID, int? RoleID) =>
        db.ControllerConf.Where(c => (UserID == null || c.UserID == UserID) && (RoleID == null || c.GroupID == RoleID)).Select(c => c.As<ControllerRole>()).ToListAsync();

    public Task SaveControlRole(string option, ControllerConf conf) => SaveRight(db, option, conf);

    internal static async Task SaveRight(BaseDBContext db, string option, ControllerConf conf)
    {
        // Edit keeps the stored CreatPeople, then copies every incoming value over the tracked
        // row. A missing ID throws, and so does any option other than edit or add.
        if (option == "edit") db.Entry(await db.ControllerConf.FindAsync(conf.ID) ?? throw new Exception("控制权限不存在")).With(e => conf.CreatPeople = e.Entity.CreatPeople).CurrentValues.SetValues(conf);
        else db.Add(option == "add" ? conf.As<ControllerConf>() : throw new Exception($"未知操作{option}"));
        db.RemoteOperationLog.Add(new RemoteOperationLog { DeviceCode = conf.DeviceCode, Content = $"控制权限{option}:{conf.SensorName}", UserName = conf.EditPeople ?? conf.CreatPeople, OperateTime = DateTime.Now });
        await db.SaveChangesAsync();
    }

    // 用户本人及其权限组的控制权限
    internal static IQueryable<ControllerConf> Rights(BaseDBContext db, int userID) =>
        db.ControllerConf.Where(c => c.UserID == userID || db.DeviceAccessUser.Any(u => u.UserID == userID && u.GroupID == c.GroupID));

    internal static PagedList<T> ControlPage<T>(BaseDBContext db, IEnumerable<PandaDevice> devices, int pageIndex, int pageSize, Func<PandaDevice, IEnumerable<string>> names) where T : DeviceControlInfo, new()
    {
        // Devices with no control names are dropped before paging, so page counts cover only
        // controllable devices.
        var page = devices.OrderBy(d => d.Code).Where(d => names(d).Any()).Select(d => d.As<T>()).ToPagedList(pageIndex, pageSize);
        var cur = db.Current(page.List.Select(d => d.Code).ToList());
        foreach (var d in page.List)
            d.Sensors = names(d).Distinct().Select(n => cur[d.Code].FirstOrDefault(s => s.Name == n) ?? new DeviceSensor { DeviceCode = d.Code, Name = n }).ToList();
        return page;
    }
}
