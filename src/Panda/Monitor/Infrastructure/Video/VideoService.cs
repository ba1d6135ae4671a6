namespace Panda.Monitor.Infrastructure;

public class VideoService(BaseDBContext db) : IVideoService
{
    // 设备（分页）及其绑定的摄像头通道
    public static List<T> Tree<T>(BaseDBContext db, IQueryable<PandaDevice> devices, int pageIndex = 1, int pageSize = 0) where T : DeviceTreeResult, new()
    {
        var devs = devices.OrderBy(d => d.Code).ToPagedList(pageIndex, pageSize).List;
        var cams = Bound(db, devs.Select(d => d.Code).ToList()).OrderBy(x => x.v.Channel).ToList();
        return devs.Select(d => new T { Code = d.Code, Name = d.Name, Children = cams.Where(c => c.b.DeviceCode == d.Code).Select(c => c.v.As<VideoPlayChannelListResult>()).ToList() }).ToList();
    }

    static IEnumerable<(SaveDeviceVideoRelationshipParam b, SaveVideoAttentionParam v)> Bound(BaseDBContext db, List<string> codes) =>
        (from b in db.DeviceVideo join v in db.VideoCamera on b.VideoID equals v.ID where codes.Contains(b.DeviceCode) select new { b, v }).AsEnumerable().Select(x => (x.b, x.v));

    public Task SaveVideoAttentionInfo(SaveVideoAttentionParam param) => db.Save(param);

    public Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param) => db.Save(param);

    public Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param) => db.Save(param.As<SaveDeviceVideoRelationshipParam>());

    public Task DeleteDeviceVideoRelationship(string id) => db.RemoveWhere(db.DeviceVideo.Where(b => b.ID == int.Parse(id)));

    public Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType(QueryVideoDeviceRelationshipParam param) =>
        Task.FromResult(Tree<DeviceTreeResult>(db, db.PandaDevice.Where(d => d.DeviceType == param.DeviceType)));

    public Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode(QueryPlayParam param) =>
        Task.FromResult(Tree<DeviceTreeResult>(db, db.PandaDevice.Where(d => d.Code == param.DeviceCode)).SelectMany(t => t.Children).ToList());

    public Task<List<VideoNumResult>> GetVideoNumList(QueryVideoNumParam param) =>
        Task.FromResult((param.Type == "DeviceType" ? (from b in db.DeviceVideo join d in db.PandaDevice on b.DeviceCode equals d.Code select new { d.DeviceType, b.VideoID }).Distinct().Select(x => x.DeviceType)
            : db.VideoCamera.Select(v => v.Area)).ToList().GroupBy(k => k).Select(g => new VideoNumResult { Name = g.Key, Count = g.Count() }).ToList());

    public Task<List<BandVideoResult>> GetVideoBandList(string Code) =>
        Task.FromResult(Bound(db, new() { Code }).Select(x => { var r = x.v.As<BandVideoResult>(); (r.RelationID, r.Type) = (x.b.ID, x.b.Type); return r; }).ToList());

    public Task<PagedList<VideoListResult>> GetVideoList(QueryVideoParam param) =>
        Task.FromResult(db.VideoCamera.Where(v => (param.Area == null || v.Area == param.Area) && (param.QueryInfo == null || v.Code.Contains(param.QueryInfo) || v.Name.Contains(param.QueryInfo)))
            .OrderBy(v => v.ID).AsEnumerable().Select(v => v.As<VideoListResult>()).ToPagedList(param.PageIndex, param.PageSize));
}
