/*
 * Manages device access groups over HTTP. Each action checks a few argument combinations and
 * throws a plain Exception with a message when they are invalid; otherwise it passes every
 * argument unchanged to the injected device-access service. Reads and deletion use GET, while
 * saving and importing use POST. Export wraps the service's stream and file name into a download
 * response, and import checks the uploaded file's size before handing over its content as a
 * stream.
 */
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using Panda.Common;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    ///设备权限管理
    /// </summary>
    [SwaggerTag("设备权限管理")]
    [APIGroup("Manage")]
    public class DeviceAccessController : BaseApiController
    {
        /// <summary>
        /// Injected once by the constructor and used by every action; the controller keeps no other
        /// state between requests.
        /// </summary>
        private readonly IDeviceAccessService _groupService;

        public DeviceAccessController(IDeviceAccessService groupService)
        {
            _groupService = groupService;
        }

        /// <summary>
        /// 设备组查询
        /// </summary>
        /// <param name="groupName">设备组名称,模糊查询</param>
        /// <param name="userID">用户ID,用户权限过滤用</param>
        /// <param name="deviceCode">设备code,用户权限过滤用</param>
        /// <param name="loginUserId">登录用户ID</param>
        /// <param name="userAccess">是否系统管理员</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<DeviceAccessGroup>> GetGroupsInfo(string groupName, int userID, int loginUserId, bool userAccess, string deviceCode, [Required]int pageIndex, [Required]int pageSize)
        {
            // Forwarded without range checks: any pageIndex and pageSize values, including zero or
            // negatives, reach the service as they are.
            return await _groupService.GetGroupsInfo(groupName, userID, loginUserId, userAccess, deviceCode, pageIndex, pageSize);
        }
        /// <summary>
        /// 授权人员查询
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="deptID">部门ID</param>
        /// <param name="query">模糊查询用户姓名、账号、电话</param>
        /// <param name="deviceCode">设备code</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<UserList>> GetGroupUsersInfo(int groupID, string deviceCode, int deptID, string query, [Required]int pageIndex, [Required]int pageSize)
        {
            // At least one key is needed. A groupID of 0 or less counts as absent, and so does a
            // null or empty deviceCode. For example, groupID=0 with deviceCode="" throws, while
            // groupID=0 with a non-empty deviceCode passes.
            if (groupID <= 0 && string.IsNullOrEmpty(deviceCode))
            {
                throw new Exception("参数groupID、deviceCode必须传一个！");
            }
            return await _groupService.GetGroupUsersInfo(groupID, deviceCode, deptID, query, pageIndex, pageSize);
        }


        /// <summary>
        /// 授权设备查询
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID">用户ID</param>
        /// <param name="loginUserId">登录用户ID</param>
        /// <param name="userAccess">是否系统管理员</param>
        /// <param name="deviceType">设备类型</param>
        /// <param name="query">设备名称、设备code</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="state">在线状态</param>
        /// <param name="queryField">查询字段</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<GroupDeviceInfoAll> GetGroupDevicesInfo(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, [Required]int pageIndex, [Required]int pageSize, string state, string queryField)
        {
            // A non-empty queryField is refused when deviceType is empty, because the field filter
            // needs a device type. An empty queryField skips this check, whatever deviceType is.
            if (!string.IsNullOrEmpty(queryField) && string.IsNullOrEmpty(deviceType))
            {
                throw new Exception("参数queryField需指定设备类型！");
            }
            return await _groupService.GetGroupDevicesInfo(groupID, userID, loginUserId, userAccess, deviceType, query, pageIndex, pageSize, state, queryField);
        }

        /// <summary>
        /// 删除设备组
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID">操作人用户ID</param>
        /// <returns></returns>
        [HttpGet]
        public async Task<bool> DeleteGroup([Required]int groupID, [Required]int userID)
        {
            // Both ids must be positive, and each message embeds the rejected value; for example,
            // groupID=-1 yields a message containing -1. The groupID check runs first, so it is
            // the only one reported when both ids are bad.
            if (groupID <= 0)
            { throw new Exception(string.Format("参数groupID值{0}有误！", groupID)); }
            if (userID <= 0)
            { throw new Exception(string.Format("参数userID值{0}有误！", userID)); }

            return await _groupService.DeleteGroup(groupID, userID);
        }
        /// <summary>
        /// 添加、修改设备组
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="userAccess">登录用户系统管理员权限标识</param>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<int> SaveAccessInfo([Required]int userID, bool userAccess, DeviceAccessGroup data)
        {
            // Only the operator id is checked here. The data object is forwarded without
            // inspection, for adding or changing a group alike, and the returned int comes from
            // the service.
            if (userID <= 0)
            { throw new Exception(string.Format("参数userID值{0}有误！", userID)); }
            return await _groupService.SaveAccessInfo(userID, userAccess, data);
        }


        /// <summary>
        /// 获取用户全部权限设备（用户列表弹窗）
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="deviceType"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<GroupDeviceInfo>> GetUserAllDevices([Required]int userID, string deviceType, string query, [Required]int pageIndex, [Required]int pageSize)
        {
            // No checks: an empty deviceType or query is forwarded as is, and the service decides
            // how to treat it.
            return await _groupService.GetUserAllDevices(userID, deviceType, query, pageIndex, pageSize);
        }
        /// <summary>
        /// 获取设备权限内用户名单（设备列表弹窗）
        /// </summary>
        /// <param name="deviceCode"></param>
        /// <param name="deptName"></param>
        /// <param name="query"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<UserList>> GetDeviceAllUsers([Required]string deviceCode, string deptName, string query, [Required]int pageIndex, [Required]int pageSize)
        {
            return await _groupService.GetDeviceAllUsers(deviceCode, deptName, query, pageIndex, pageSize);
        }


        /// <summary>
        /// 设备/人员-授权统计
        /// </summary>
        /// <param name="groupKey"></param>
        /// <param name="groupType"></param>
        /// <param name="statisticType"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceGroupNum>> GetAccessStatistic([Required]string groupKey, string groupType, string statisticType, string query)
        {
            // Two pairings are refused: counting users grouped by user, and counting devices
            // grouped by device. The comparison is exact and ordinal, so only those literal values
            // trigger it. Any other pairing, including a null groupType or statisticType, reaches
            // the service.
            if (groupType == "用户" && statisticType == "用户")
            {
                throw new Exception("无法对指定用户按组织机构统计用户数量");
            }
            if (groupType == "设备" && statisticType == "设备")
            {
                throw new Exception("无法对指定设备按设备类型统计设备数量");
            }
            return await _groupService.GetAccessStatistic(groupKey, groupType, statisticType, query);
        }
        /// <summary>
        /// 设备类型统计
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <param name="loginUserId"></param>
        /// <param name="userAccess"></param>
        /// <param name="deviceType"></param>
        /// <param name="query"></param>
        /// <param name="queryField"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceTypeNum>> GetDeiceTypeStatistic(int groupID, int userID, int loginUserId, bool userAccess, string deviceType, string query, string queryField)
        {
            // Either groupID or userID must be positive; both at 0 or less throws. The queryField
            // rule that follows matches GetGroupDevicesInfo, so both actions accept the same
            // filter combinations.
            if (groupID <= 0 && userID <= 0)
            {
                throw new Exception("参数groupID、userID必须传一个！");
            }
            if (!string.IsNullOrEmpty(queryField) && string.IsNullOrEmpty(deviceType))
            {
                throw new Exception("参数queryField需指定设备类型！");
            }
            return await _groupService.GetDeiceTypeStatistic(groupID, userID, loginUserId, userAccess, deviceType, query, queryField);
        }

        /// <summary>
        /// 导出授权设备列表
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <param name="deviceType"></param>
        /// <param name="query"></param>
        /// <param name="state"></param>
        /// <param name="queryField"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<FileStreamResult> ExportAccessDeviceList(int groupID, int userID, string deviceType, string query, string state, string queryField)
        {
            // The service returns one object carrying both the content stream and the file name;
            // neither is checked here.
            var m = await _groupService.ExportAccessDeviceList(groupID, userID, deviceType, query, state, queryField);

            // File hands the stream to a FileStreamResult, which writes it as the response body
            // and disposes it afterwards. The generic octet-stream type prompts a download, and
            // m.fileName becomes the attachment name.
            return File(m.stream, "application/octet-stream;charset=UTF-8", m.fileName);
        }


        /// <summary>
        /// 导入授权设备
        /// </summary>
        /// <param name="groupID"></param>
        /// <param name="userID"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> ImportAccessDevice(int groupID, int userID, [Required]IFormFile file)
        {
            // An empty upload is refused before the service is called.
            if (file.Length == 0)
            {
                throw new Exception("上传文件不能为空");
            }
            // The cap is 500 * 1024 * 1024 = 524,288,000 bytes. A file of exactly that size
            // passes, and one byte more throws.
            if (file.Length > 500 * 1024 * 1024)
            {
                throw new Exception("上传文件不能大于500M");
            }
            // The service receives only a read stream over the uploaded content, not the file name
            // or content type. groupID and userID are forwarded unchecked.
            return await _groupService.ImportAccessDevice(groupID, userID, file.OpenReadStream());
        }

    }
}
