namespace Panda.Monitor.Infrastructure;

public partial class DeviceService
{
    public Task<List<VideoInfoVM>> GetDeviceVideoList(string deviceType, string queryInfo, int userID, int pageIndex, int pageSize, int level) =>
        Task.FromResult(VideoService.Tree<VideoInfoVM>(_db, _db.VisibleDevices(userID, true).Where(d => d.DeviceType == deviceType && (queryInfo == null || d.Code.Contains(queryInfo) || d.Name.Contains(queryInfo))), pageIndex, pageSize));
}
