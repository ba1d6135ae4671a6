/*
 * Declares the video operations: saving camera entries, linking devices to cameras or door access,
 * removing links, and listing cameras by device, by type, by binding or by page.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IVideoService
{
    Task SaveVideoAttentionInfo(SaveVideoAttentionParam param);
    Task SaveDeviceVideoRelationship(SaveDeviceVideoRelationshipParam param);
    Task SaveDeviceVideoMenJin(SaveDeviceVideoMenJinParam param);
    Task DeleteDeviceVideoRelationship(string id);
    Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType(QueryVideoDeviceRelationshipParam param);
    Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode(QueryPlayParam param);
    Task<List<VideoNumResult>> GetVideoNumList(QueryVideoNumParam param);
    Task<List<BandVideoResult>> GetVideoBandList(string Code);
    Task<PagedList<VideoListResult>> GetVideoList(QueryVideoParam param);
}
