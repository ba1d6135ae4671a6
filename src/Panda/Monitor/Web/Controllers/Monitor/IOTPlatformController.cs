/*
 * Serves device-control listings and control permissions. Reads go straight to the injected
 * platform service. The save action is limited by its authorization attribute to the level it
 * names. It first checks that the operator for the chosen option is present and that the
 * permission belongs to a group or a user, then hands the configuration to the service.
 */
using Microsoft.AspNetCore.Mvc;
using Panda.Monitor.ApplicationCore;
using Panda.Monitor.Infrastructure;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web.Controllers.Monitor
{
    /// <summary>
    /// 物联平台管理
    /// </summary>
    [SwaggerTag("物联平台管理")]
    [Panda.Web.APIGroup("Monitor")]
    public class IOTPlatformController : Panda.Web.BaseApiController
    {
        private IIOTPlatformService _platformService;
        public IOTPlatformController(IIOTPlatformService platformService)
        {
            _platformService=platformService;
        }
        [HttpGet]
        public async Task<Common.PagedList<DeviceControlInfo>> DeviceControlList([Required] string accountTypes, string controlType, string queryWhere, [Required] int pageIndex, [Required] int pageSize, int userID, bool userAccess)
        {
            // The account types, control type, free-text filter, paging values and the user id
            // with its access flag are passed as received; the controller does no paging itself.
            return await _platformService.DeviceControlList(accountTypes, controlType, queryWhere, pageIndex, pageSize, userID, userAccess);
        }

        [HttpGet]
        public async Task<List<TypeInfo>> GetControlList(string typeName = "")
        {
            return await _platformService.GetControlList(typeName);
        }

        [HttpGet]
        public async Task<List<ControllerRole>> GetControlRole(int? UserID, int? RoleID)
        {
            return await _platformService.GetControlRole(UserID, RoleID); 
        }

        [HttpPost]
        [ApiAuthorize(Common.UserLevel.Cj)]
        public async Task SaveControlRole([Required] string option, [Required] ControllerConf conf)
        {
            // The operator check depends on option: "edit" needs EditPeople and "add" needs
            // CreatPeople. Any other option value skips both checks and reaches the service as is.
            if (option == "edit" && string.IsNullOrEmpty(conf.EditPeople))
            {
                throw new Exception("未传入编辑操作人信息");
            }
            if (option == "add" && string.IsNullOrEmpty(conf.CreatPeople))
            {
                throw new Exception("未传入新增操作人信息");
            }
            // This fails only when GroupID and UserID are both null, so supplying either one, or
            // both, is accepted.
            if ((conf.GroupID == null) && (conf.UserID == null)){
                throw new Exception("未传入任何权限所属对象(GroupID或UserID)");
            }
            await _platformService.SaveControlRole(option, conf);
        }
    }
}
