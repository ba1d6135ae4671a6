/*
 * Manages video cameras (VideoCamera) and their bindings to devices (DeviceVideo). Bound joins one
 * device's bindings to their cameras ordered by Channel. Channels and GetVideoBandList project
 * that join, and Tree builds one node per device with its channels as children. The save and
 * delete methods write straight through db. The query methods run synchronously and wrap their
 * results in Task.FromResult.
 */
namespace Panda.Monitor.Infrastructure;

public class VideoService(BaseDBContext db) : IVideoService
{
    /// <summary>
    /// Devices are ordered by Code before paging, so pages stay stable; Channels then runs one
    /// query for each device on the page.
    /// </summary>
    public static List<T> Tree<T>(BaseDBContext db, IEnumerable<PandaDevice> devices, int pageIndex = 1, int pageSize = 0) where T : DeviceTreeResult, new() =>
        devices.OrderBy(d => d.Code).ToPagedList(pageIndex, pageSize).List.Select(d => new T { Code = d.Code, Name = d.Name, Children = Channels(db, d.Code) }).ToList();

    /// <summary>
    /// An inner join, so a binding whose VideoID has no camera drops out.
    /// </summary>
    static IEnumerable<Binding> Bound(BaseDBContext db, string code) =>
        from b in db.DeviceVideo where b.DeviceCode == code join v in db.VideoCamera on b.VideoID equals v.ID orderby v.Channel select new Binding(b, v);

    static List<VideoPlayChannelListResult> Channels(BaseDBContext db, string code) => Bound(db, code).Select(x => x.v.As<VideoPlayChannelListResult>()).ToList();

    record Binding(SaveDeviceVideoRelationshipParam b, SaveVideoAttentionParam v);

    public Task SaveVideoAttentionInfo(SaveVideoAttentionParam param) => db.Save(param);

    public Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param) => db.Save(param);

    /// <summary>
    /// The parameter is converted to a relationship row and saved into the same DeviceVideo table.
    /// </summary>
    public Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param) => db.Save(param.As<SaveDeviceVideoRelationshipParam>());

    /// <summary>
    /// id must be numeric, because int.Parse throws otherwise.
    /// </summary>
    public Task DeleteDeviceVideoRelationship(string id) => db.RemoveWhere(db.DeviceVideo.Where(b => b.ID == int.Parse(id)));

    public Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType(QueryVideoDeviceRelationshipParam param) =>
        Task.FromResult(Tree<DeviceTreeResult>(db, db.PandaDevice.Where(d => d.DeviceType == param.DeviceType)));

    public Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode(QueryPlayParam param) =>
        Task.FromResult(Channels(db, param.DeviceCode));

    /// <summary>
    /// For "DeviceType", distinct (DeviceType, VideoID) pairs are counted, so a camera bound to two
    /// pumps of type X adds 1 to X, not 2. Any other Type counts cameras per Area.
    /// </summary>
    public Task<List<VideoNumResult>> GetVideoNumList(QueryVideoNumParam param) =>
        Task.FromResult((param.Type == "DeviceType" ? (from b in db.DeviceVideo join d in db.PandaDevice on b.DeviceCode equals d.Code select new { d.DeviceType, b.VideoID }).Distinct().Select(x => x.DeviceType)
            : db.VideoCamera.Select(v => v.Area)).GroupBy(k => k).Select(g => new VideoNumResult { Name = g.Key, Count = g.Count() }).ToList());

    /// <summary>
    /// RelationID and Type come from the binding; every other field comes from the camera.
    /// </summary>
    public Task<List<BandVideoResult>> GetVideoBandList(string Code) =>
        Task.FromResult(Bound(db, Code).Select(x => x.v.As<BandVideoResult>().With(r => (r.RelationID, r.Type) = (x.b.ID, x.b.Type))).ToList());

    /// <summary>
    /// A null Area or QueryInfo turns that filter off, and QueryInfo matches any substring of Code
    /// or Name. After AsEnumerable the conversion and the paging run in memory over all matching
    /// rows.
    /// </summary>
    public Task<PagedList<VideoListResult>> GetVideoList(QueryVideoParam param) =>
        Task.FromResult(db.VideoCamera.Where(v => (param.Area == null || v.Area == param.Area) && (param.QueryInfo == null || v.Code.Contains(param.QueryInfo) || v.Name.Contains(param.QueryInfo)))
            .OrderBy(v => v.ID).AsEnumerable().Select(v => v.As<VideoListResult>()).ToPagedList(param.PageIndex, param.PageSize));
}
