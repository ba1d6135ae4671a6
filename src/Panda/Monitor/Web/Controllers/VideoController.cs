/*
 * Holds two controllers. VideoController passes calls for video attention, device–video binding,
 * access-control/vehicle binding and video listing to an injected video service. Its save and
 * delete actions return nothing, while its queries return lists or a paged list built by that
 * service. FenmeViaServerController does the same for a separate service under its own API group,
 * adding one argument check before fetching device real-time info. Neither controller keeps state
 * beyond its injected service.
 */
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
 
namespace Panda.Monitor.Web.Controllers
{    
    [SwaggerTag("视频管理")]
    [APIGroup("Security")]
    public class VideoController : BaseApiController
    {
        /// <summary>
        /// Only dependency of this controller; every action awaits it and returns its result
        /// directly.
        /// </summary>
        private IVideoService _videoService;

        public VideoController(IVideoService videoService)
        {
            _videoService = videoService;
        }   
        
        
        /// <summary>
        /// 修改视频基础资料
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task SaveVideoAttentionInfo([FromBody] SaveVideoAttentionParam param)
        {
            // Returns a Task with no value, so the client gets an empty success response unless
            // the service throws.
            await _videoService.SaveVideoAttentionInfo(param);
        }

        /// <summary>
        /// 添加修改关注视频
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task SaveDeviceVideoRelationship([FromBody] SaveDeviceVideoRelationshipParam param)
        {
            await _videoService.SaveDeviceVideoRelationship(param);
        }

        /// <summary>
        /// 添加修改设备门禁/车辆
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task SaveDeviceVideoMenJin([FromBody] SaveDeviceVideoMenJinParam param)
        {
            await _videoService.SaveDeviceVideoMenJin(param);
        }


        /// <summary>
        /// 删除关注视频
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task DeleteDeviceVideoRelationship(string id)
        {
            // The id arrives as text from the query string and is forwarded without checks; it is
            // null when the key is missing.
            await _videoService.DeleteDeviceVideoRelationship(id);
        }

        /// <summary>
        /// 获取监控设备通道列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceTreeResult>> GetVideoDeviceListByDeviceType([FromQuery] QueryVideoDeviceRelationshipParam param)
        {
            // FromQuery binds the parameter object's properties from separate query-string keys
            // rather than from a request body.
            return await _videoService.GetVideoDeviceListByDeviceType(param);
        }

        /// <summary>
        /// 预览根据设备code获取监控列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<VideoPlayChannelListResult>> GetVideoPlayListByDeviceCode([FromQuery] QueryPlayParam param)
        {
            return await _videoService.GetVideoPlayListByDeviceCode(param);
        }


        /// <summary>
        /// 获取摄像头数目
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<VideoNumResult>> GetVideoNumList([FromQuery] QueryVideoNumParam param)
        {
            return await _videoService.GetVideoNumList(param);
        }

        /// <summary>
        /// 获取设备绑定摄像头列表
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<BandVideoResult>> GetVideoBandList([Required]string Code)
        {
            // Code is required from the query string and reaches the service unchanged.
            return await _videoService.GetVideoBandList(Code);
        }

        /// <summary>
        /// 获取监控列表
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<VideoListResult>> GetVideoList([FromQuery] QueryVideoParam param)
        {
            return await _videoService.GetVideoList(param);
        }

    }

    /// <summary>
    /// Has its own Swagger tag and API group, so its actions are documented apart from
    /// VideoController even though both sit in one file.
    /// </summary>
    [SwaggerTag("示例项目相关服务")]
    [APIGroup("FenmeViaServer")]
    public class FenmeViaServerController : BaseApiController
    {
        private IFenmeViaService _fenmeViaService;

        public FenmeViaServerController(IFenmeViaService fenmeViaService)
        {
            _fenmeViaService = fenmeViaService;
        }


        /// <summary>
        /// 监控-获取数池时气压三个设备轮播图
        /// </summary>
        /// <param name="theme"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceTypeInfo>> GetMapTipInfo(string theme, string user)
        {
            // theme and user are optional strings, forwarded as they are and possibly null.
            return await _fenmeViaService.GetMapTipInfo(theme,user);
        }



        /// <summary>
        /// 获取设备实时信息（用户权限）
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<ResultDevice> DeviceRealInfoNew(Q_DeviceRealInfo query)
        {
            // The request must name at least one device type: a null or empty accountFieldParams
            // list throws before the service is called.
            if (query.accountFieldParams == null || query.accountFieldParams.Count == 0)
            {throw new Exception("设备类型不能为空！");}
            return await _fenmeViaService.DeviceRealInfoNew(query);
        }



        /// <summary>
        /// 监测-查询历史曲线
        /// </summary>
        /// <param name="querys"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<PagedList<EquipmentData>>> GetRunLogHistorys([FromBody]List<Q_DeviceReport> querys)
        {
            // Accepts several report queries in one JSON body and returns the service's list of
            // paged results. An empty list is passed through unchecked.
            return await _fenmeViaService.GetRunLogHistorys(querys);
        }


    }
}
