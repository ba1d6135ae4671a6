/*
 * Passes the devices of the given type that the user may see and whose code or name contains
 * queryInfo, with the paging values, to VideoService.Tree.
 */
namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public Task<List<VideoInfoVM>> GetDeviceVideoList(string deviceType, string queryInfo, int userID, int pageIndex, int pageSize, int level) =>
        Task.FromResult(VideoService.Tree<VideoInfoVM>(_db, _db.Devices(deviceType, userID, true, queryInfo), pageIndex, pageSize));
}
