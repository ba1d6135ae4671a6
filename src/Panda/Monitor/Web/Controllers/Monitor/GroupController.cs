/*
 * Exposes group administration over HTTP: paged group listing, group deletion, reading the devices
 * or users attached to groups, listing the devices a user can reach, and posting user or device
 * memberships. Each action passes its arguments unchanged to the injected group service and
 * returns its result, so filtering, paging and storage all happen in the service. Only the delete
 * and per-user device lookups check their input here.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 分组管理
    /// </summary>
    [SwaggerTag("分组管理")]
    [Panda.Web.APIGroup("Monitor")]
    public class GroupController : Panda.Web.BaseApiController
    {
        private readonly IGroupService _groupService;
        public GroupController(IGroupService groupService) {
            _groupService = groupService;
        }

        [HttpGet]
        public async Task<Common.PagedList<GroupInfo>> GetGroupsInfo(string groupIDs, string groupName, int pageIndex, int pageSize) { 
            // Page index and size are handed on without range checks; any bounds are enforced by
            // the service.
            return await _groupService.GetGroupsInfo(groupIDs,groupName,pageIndex,pageSize);
        }

        [HttpGet]
        public async Task<bool> DeleteGroup([Required] int groupID)
        {
           // A zero or negative id is rejected before the service is called, so the service only
           // receives positive ids; for example groupID=0 throws with 0 in the message.
           if(groupID <= 0){ throw new Exception($"参数值{groupID}有误！");}
           return await _groupService.DeleteGroup(groupID);
        }

        [HttpGet]
        public async Task<List<GroupInfo>> GetDeviceByGroup(string groupsID, bool getInfo)
        {
            return await _groupService.GetDeviceByGroup(groupsID,getInfo);
        }
        [HttpGet]
        public async Task<List<GroupInfo>> GetUsersByGroup(string groupIds)
        {
            return await _groupService.GetUsersByGroup(groupIds);
        }
        [HttpGet]
        public async Task<List<DeviceModel>> GetDevicesByUser([Required] int userId, string deviceTypes) {

            // Same guard as delete: a userId below 1 fails the request before the service is
            // reached.
            if (userId <= 0) { throw new Exception("参数userId有误！"); }
            return await _groupService.GetDevicesByUser(userId,deviceTypes);
        }
        [HttpPost]
        public async Task GroupRelateUsers([FromBody] UserGroup userList)
        {
            await _groupService.GroupRelateUsers(userList);
        }
        [HttpPost]
        public async Task GroupRelateDevices([FromBody] DeviceGroup groupList)
        {
            await _groupService.GroupRelateDevices(groupList);
        }
    }
}
