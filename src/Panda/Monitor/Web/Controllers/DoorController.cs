/*
 * Exposes the access-control (door) module over HTTP, with every action delegating to
 * IDoorService. Complex filters come in as objects bound from the query string on GET actions, or
 * from the JSON body on most POST actions. Results pass back unchanged, including paged lists. The
 * groups cover person tracks, reference lists, statistics, real-time status, door configuration
 * and user authorization, dashboard figures, door control, and the ISC and SDK device connections.
 * The only shared state is the injected service.
 */
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Panda.Monitor.ApplicationCore;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Panda.Common;
using Panda.Web;

namespace Panda.Monitor.Web.Controllers
{
    /// <summary>
    /// 门禁管理API
    /// </summary>
    [SwaggerTag("门禁管理")]
    [APIGroup("Security")]
    public class DoorController : BaseApiController
    {
        /// <summary>
        /// The single dependency; the constructor assigns it and no other member changes it.
        /// </summary>
        private IDoorService _doorService;//门禁服务


        /// <summary>
        /// Resolved by ASP.NET Core's dependency injection when the controller is created.
        /// </summary>
        public DoorController(IDoorService doorService)
        {
            _doorService = doorService;
        }

        #region API群-人员轨迹

        /// <summary>
        /// 查询门禁通行统计表（分页）
        /// </summary>
        [HttpGet]
        public async Task<PagedList<PersonTrackStaticsResult>> GetPersonTrackStaticsList([FromQuery]QueryPersonTrackParam param)
        {
            // [FromQuery] fills every property of the parameter object from query-string keys of
            // the same names, so new filter fields need no change here.
            return await _doorService.GetPersonTrackStaticsList(param);
           
        }

        /// <summary>
        /// 查询单位门人员轨迹登入登出记录
        /// </summary>
        [HttpGet]
        public async Task<List<PersonTrackRecordResult>> GetPersonTrackRecord([FromQuery]QueryPersonTrackRecordParam param)
        {
            return await _doorService.GetPersonTrackRecord(param);

        }
        #endregion

        #region API群-基础数据
        /// <summary>
        /// 查询门禁所属单位列表(key:id,value:name)
        /// </summary>
        [HttpGet]
        public async Task<List<OrganNameResult>> GetMenJinOrganName()
        {
           // The unit list and the person list below take no input and return the service's lists
           // as they are.
           return await _doorService.GetMenJinOrganName();
        }

        /// <summary>
        /// 查询人员列表(key:Code,value:Name)
        /// </summary>
        [HttpGet]
        public async Task<List<UserInfoResult>> GetMenJinUserInfoResult()
        {
            return await _doorService.GetMenJinUserInfoResult();
        }
        #endregion

        #region API群－门禁统计分析
        /// <summary>
        /// 查询门禁统计数据
        /// </summary>
        [HttpGet]
        public async Task<DeviceTotal> DoorStatisAnalysis([FromQuery] QueryStaticsParam param)
        {
           // Uses the same QueryStaticsParam as GetBoorBrandStatic, so a change to that type
           // affects both statistics endpoints.
           return await _doorService.DoorStatisAnalysis(param);
        }

        #endregion

        #region API群－门禁实时数据
        /// <summary>
        /// 查询门禁报警等级及描述
        /// </summary>
        [HttpPost]
        public async Task<List<ValueName>> GetDoorAlarmRealLevelInfo([Required]List<string> deviceCodes)
        {
           // The list of device codes is required; the codes are forwarded as one collection
           // without being checked here.
           return await _doorService.GetDoorAlarmRealLevelInfo(deviceCodes);
        }

        /// <summary>
        /// 查询实时门禁报警列表
        /// </summary>
        [HttpGet]
        public async Task<PagedList<AlarmRealTimeResult>> GetDoorAlarmListRealTime([FromQuery]AlarmRealTimeParam param)
        {
          return  await _doorService.GetDoorAlarmListRealTime(param);
        }

        /// <summary>
        /// 查询门禁实时信息列表
        /// </summary>
        [HttpGet]
        public async Task<PagedList<DeviceInfoResult>> GetDoorRealInfo([FromQuery]DeviceRealInfoParam param)
        {
           // GetDoorRealInfo and GetDoorRealInfoNew share the parameter and result types and
           // differ only in which service method they call.
           return await _doorService.GetDoorRealInfo(param);
        }

        /// <summary>
        /// 查询门禁实时信息列表
        /// </summary>
        [HttpGet]
        public async Task<PagedList<DeviceInfoResult>> GetDoorRealInfoNew([FromQuery]DeviceRealInfoParam param)
        {
            return await _doorService.GetDoorRealInfoNew(param);
        }

        /// <summary>
        /// 查询门锁状态历史表
        /// </summary>
        [HttpGet]
        public async Task<List<DoorStatusResult>> GetDoorStatusData([FromQuery]DoorStatusParam param)
        {
           return await _doorService.GetDoorStatusData(param);
        }
        #endregion

        #region API群－配置门禁
        /// <summary>
        /// 获取门禁详细信息
        /// </summary>
        [HttpGet]
        public async Task<List<DoorInfoResult>> GetDoorInfoByCode([FromQuery]CodeParam param)
        {
            // Returns a list from a CodeParam, whereas GetDoorDetailByCode takes a bare code
            // string and returns a single detail object.
            return  await _doorService.GetDoorInfoByCode(param);
        }

        /// <summary>
        ///　查询门禁通行记录（分页）
        /// </summary>
        [HttpGet]
        public async Task<PagedList<PersonTrackRecordResult>> GetDoorAccessLog([FromQuery]QueryRecodeParam param)
        {
          // The access log and the control log below take the same QueryRecodeParam and differ
          // only in the service method and the result type.
          return await   _doorService.GetDoorAccessLog(param) ;
        }

        /// <summary>
        /// 查询门禁控制日志（分页）
        /// </summary>
        [HttpGet]
        public async Task<PagedList<DoorControlResult>> GetDoorControlLog([FromQuery]QueryRecodeParam param)
        {
            return await _doorService.GetDoorControlLog(param);
        }

        /// <summary>
        /// 根据机房获取母机的机房编号及名称
        /// </summary>
        [HttpGet]
        public async Task<List<CodeNameResult>> GetDoorListByCode([Required]string Code)
        {
            // Code is required; the service matches it against the machine room.
            return  await _doorService.GetDoorListByCode(Code);
        }

        /// <summary>
        /// 查询门禁基础信息表（分页）
        /// </summary>
        [HttpGet]
        public async Task<PagedList<DoorListResult>> GetDoorInfoList([FromQuery]QueryDoorInfoParam param)
        {
            return await _doorService.GetDoorInfoList(param);
        }

        /// <summary>
        /// 获取门禁详细信息
        /// </summary>
        [HttpGet]
        public async Task<DoorDetailResult> GetDoorDetailByCode([Required]string code)
        {
            // A bare code string is bound from the query and must be present.
            return await _doorService.GetDoorDetailByCode(code);
        }

        /// <summary>
        /// 增加编辑门禁
        /// </summary>
        [HttpPost]
        public async Task SaveDoorInfo([FromBody]SaveDoorInfoParam param)
        {
            // One endpoint serves both add and edit; the service decides which one applies.
            await _doorService.SaveDoorInfo(param);
        }

        /// <summary>
        /// 批量保存门禁
        /// </summary>
        [HttpPost]
        public async Task MultiSaveDoorInfo([FromBody]List<SaveDoorInfoParam> param)
        {
            // The batch version takes a JSON array of the same SaveDoorInfoParam items as
            // SaveDoorInfo.
            await _doorService.MultiSaveDoorInfo(param);
        }

        /// <summary>
        /// 删除门禁信息
        /// </summary>
        [HttpGet]
        public async Task DeleteDoorByCode([Required]string code)
        {
            // Deletion is reached by a GET request keyed by a single door code.
            await _doorService.DeleteDoorByCode(code);
        }

        /// <summary>
        /// 查询门禁授权人员信息表（分页）
        /// </summary>
        [HttpGet]
        public async Task<PagedList<DoorUserResult>> GetDoorUserByCode([FromQuery]QueryDoorUserParam param)
        {
            return await _doorService.GetDoorUserByCode(param);
        }

        /// <summary>
        /// 新增设备门禁绑定
        /// </summary>
        [HttpPost]
        public async Task BandDoorDevice([FromBody]BandDoorDeviceParam param)
        {
            // Binding and unbinding take the same BandDoorDeviceParam shape.
            await _doorService.BandDoorDevice(param);
        }

        /// <summary>
        /// 解绑门禁绑定设备
        /// </summary>
        [HttpPost]
        public async Task DeleteDeviceDoorBand(BandDoorDeviceParam param)
        {
            await _doorService.DeleteDeviceDoorBand(param);
        }

        /// <summary>
        ///　新增授权用户绑定门禁
        /// </summary>
        [HttpPost]
        public async Task SaveDoorUser([FromBody]SaveDoorUserParam param)
        {
            // The user-to-door binding comes from the request body.
            await _doorService.SaveDoorUser(param);
        }

        /// <summary>
        /// 批量删除门禁授权人员
        /// </summary>
        [HttpGet]
        public async Task DeleteDoorUserByCodes([Required]string codes)
        {
            // All the codes travel as one required string; how it is split into individual codes
            // is up to the service.
            await _doorService.DeleteDoorUserByCodes(codes);
        }

        /// <summary>
        /// 获取门禁树形结构
        /// </summary>
        [HttpGet]
        public async Task<List<DoorTreeResult>> GetDoorTree([FromQuery]QueryDoorTreeParam param)
        {
             // The tree filter is bound from the query string, and the service builds the whole
             // tree.
             return  await _doorService.GetDoorTree(param);
        }

        #endregion

        #region API群-大屏查询

        /// <summary>
        /// 获取门禁品牌分布
        /// </summary>
        [HttpGet]
        public async Task<DoorBrandResult> GetBoorBrandStatic([FromQuery] QueryStaticsParam param)
        {
            // The brand distribution and the door counts feed the dashboard group and follow the
            // same query-object pattern.
            return await _doorService.GetBoorBrandStatic(param);
        }

        /// <summary>
        /// 获取门禁点数
        /// </summary>
        [HttpGet]
        public async Task<List<DoorNumResult>> GetDoorNumList([FromQuery]QueryDoorNumParam param)
        {
            return await _doorService.GetDoorNumList(param);
        }
        #endregion

        #region 门禁控制相关接口

        /// <summary>
        /// 查询门禁权限
        /// </summary>
        [HttpGet]
        public async Task<DoorAbilityResult> GetDoorAbility([Required]string Code)
        {
            // The action name drops the Async suffix, but it calls GetDoorAbilityAsync on the
            // service.
            return await _doorService.GetDoorAbilityAsync(Code);
        }

        /// <summary>
        /// 获取海康门禁权限组
        /// </summary>
        [HttpPost]
        public async Task<List<HKISC_AccessListResult>> GetHKISCAccessList([FromBody] ISCHostParam param)
        {
            // The ISC host details come from the JSON body, which is why this read is a POST.
            return await _doorService.GetHKISCAccessList(param);
        }

        /// <summary>
        /// 门禁控制
        /// </summary>
        [HttpGet]
        public async Task ControlDoor([FromQuery] DoorControlParam param)
        {
            // Door control is sent as a GET, with the control parameters bound from the query
            // string.
            await _doorService.ControlDoorAsync(param);
        }

        /// <summary>
        /// 下发人员
        /// </summary>
        [HttpGet]
        public async Task<string> SyncDoorPerson()
        {
            // Takes no input and returns the service's string result as it is.
            return await _doorService.SyncDoorPerson();
        }
        #endregion

        #region 海康ISC对接接口

        /// <summary>
        /// 获取ISC平台设备列表
        /// </summary>
        [HttpPost]
        public async Task<List<ISCDeviceInfo>> GetISCDeviceList([FromBody] ISCHostParam param)
        {
            // The ISC device, door and door-status queries all post the same ISCHostParam to reach
            // the platform.
            return await _doorService.GetISCDeviceList(param);
        }

        /// <summary>
        /// 获取ISC平台门禁列表
        /// </summary>
        [HttpPost]
        public async Task<List<ISCDoorInfo>> GetISCDoorList([FromBody] ISCHostParam param)
        {
            return await _doorService.GetISCDoorList(param);
        }

        /// <summary>
        /// 获取ISC平台门禁状态
        /// </summary>
        [HttpPost]
        public async Task<List<StatusInfo>> GetISCDoorStatus([FromBody] ISCHostParam param)
        {
            return await _doorService.GetISCDoorStatus(param);
        }

        /// <summary>
        /// 综安平台获取 设备端 基本信息
        /// </summary>
        [HttpGet]
        public async Task<DeviceBasicData> GetYSDeviceInfo([Required]string ip)
        {
            // The device is identified only by its ip.
            return await _doorService.GetYSDeviceInfo(ip);
        }

        /// <summary>
        /// 门禁设备登入
        /// </summary>
        [HttpGet]
        public async Task<int> HKSDKDeviceLogin([Required]string ip, [Required]string port, [Required]string user, [Required]string pass)
        {
            // All four connection values are required query parameters; the int from the service
            // goes back unchanged.
            return await _doorService.HKSDKDeviceLogin(ip, port, user, pass);
        }

        /// <summary>
        /// 设置门禁回调
        /// </summary>
        [HttpGet]
        public async Task<bool> HKSDKSetAlarm([Required]string ip)
        {
            // Setting the callback and logging out identify the device only by the same ip passed
            // to HKSDKDeviceLogin.
            return await _doorService.HKSDKSetAlarm(ip);
        }

        /// <summary>
        /// 门禁设备登出
        /// </summary>
        [HttpGet]
        public async Task<bool> HKSDKDeleteDevice([Required]string ip)
        {
            return await _doorService.HKSDKDeleteDevice(ip);
        }

        #endregion

        #region API群-平台概览

        /// <summary>
        /// 查询门禁设备统计
        /// </summary>
        [HttpGet]
        public async Task<PandaAcsVms> GetACSDevieSum(int userID,bool userAccess)
        {
            // userID is a plain int, so it binds as 0 when omitted, and userAccess binds as false.
            return await _doorService.GetACSDevieSum(userID, userAccess);

        }

        #endregion
    }
}
