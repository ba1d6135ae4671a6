/*
 * Handles device ledger management: adding or updating devices, exporting and importing device
 * data as files, listing devices, finding and repairing abnormal entries, and reading field values
 * for filter pickers. Most actions forward straight to the injected management service. The import
 * and repair actions validate their input first. Export wraps the service's stream and file name
 * into a download response.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;

namespace Panda.Monitor.Web
{
    [SwaggerTag("设备管理")]
    [APIGroup("Manage")]
    public class DeviceManageController : BaseApiController
    {
        /// <summary>
        /// Set once in the constructor; every action goes through it.
        /// </summary>
        private readonly IDeviceManageService _service;
        public DeviceManageController(IDeviceManageService service)
        {
            _service = service;
        }

        /// <summary>
        /// 新增或者更新设备
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> AddOrUpdatePandaDevice([FromBody] DeviceParam model)
        {
            return await _service.AddOrUpdatePandaDevice(model);
        }

        /// <summary>
        /// 导出设备信息
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task<FileStreamResult> ExportDeviceInfos([Required]string accountName, bool IsData, string info, string fieldGroup, string dateGroup,
            DateTime? timeFrom, DateTime? timeTo, string ids,int userID,bool userAccess, bool exportAll = false)
        {
            // The service takes IsData after userID, not in this action's parameter order. It
            // returns a pair holding the stream and the file name.
            var fileStream = await _service.ExportDeviceInfos(accountName,info,fieldGroup,dateGroup,timeFrom,timeTo,ids,userID,IsData, userAccess,exportAll);
            // Sent as a generic binary download under the file name chosen by the service.
            return File(fileStream.stream, "application/octet-stream;charset=UTF-8", fileStream.fileName);
        }

        /// <summary>
        /// 导入设备信息
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> ImportDeviceInfos([Required]IFormFile file, [Required]string accountName, [Required]string deviceType,[Required] string userID,[Required] string userName,string importGroup,bool isCheck=false)
        {
            // An empty upload is rejected before the service sees it. Valid files reach the
            // service as their read stream, together with userID and userName as strings.
            if (file.Length == 0)
            {
                throw new System.Exception("上传文件不能为空");
            }
            else if (file.Length > (524288000))
            {
                // Reached when the upload exceeds 524288000 bytes (500 * 1024 * 1024). A file of
                // exactly that size still goes to the service.
                throw new System.Exception("上传文件不能大于500M");
            }
            else
                return await _service.ImportDeviceInfos(deviceType,accountName, file.OpenReadStream(), userID, userName, importGroup, isCheck);
        }

        /// <summary>
        /// 获取设备列表
        /// </summary>
        /// <param name="device"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <param name="sorts"></param>
        /// <param name="fields"></param>
        /// <param name="dataSource"></param>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PagedList<DeviceManageModel>> GetDeviceList([Required] string device, int pageSize, int pageIndex, string sorts, string fields, 
            string dataSource, string query, int userID, bool userAccess)
        {
            // sorts, fields, dataSource and query are passed through as raw strings.
            return await _service.GetDeviceList(device, pageSize, pageIndex, sorts, fields, dataSource, query, userID, userAccess);
        }

        /// <summary>
        /// 获取设备异常检测列表
        /// </summary>
        /// <param name="device"></param>
        /// <param name="fields"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<AbnormalDevice>> CheckDeviceList([Required] string device, string fields)
        {
            return await _service.CheckDeviceList(device, fields);
        }

        /// <summary>
        /// 修复设备信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task FixDeviceInfo(List<AbnormalDevice> data)
        {
            // An empty list is rejected with ArgumentNullException before the service is called.
            if (data.Count <= 0)
            {
                throw new System.ArgumentNullException("未传入需要校准的设备信息");
            }
            // The list has the same element type that CheckDeviceList returns, so its results can
            // be sent back here.
            await _service.FixDeviceInfo(data);
        }

        /// <summary>
        /// 设备台账
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="deviceType"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<DeviceDetailInfo>> GetDeviceDetailInfo(string accountName, string deviceType, string name)
        {
            return await _service.GetDeviceDetailInfo(accountName, deviceType, name);
        }

        /// <summary>
        /// 导入弹出式组合条件包含值
        /// </summary>
        /// <param name="accountName"></param>
        /// <param name="fields"></param>
        /// <param name="querys"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<FieldValues>> GetDeviceFieldGroup([Required] string accountName, string fields, string querys)
        {
            // accountName is required; fields and querys are optional and forwarded as given.
            return await _service.GetDeviceFieldGroup(accountName, fields, querys);
        }

        [HttpGet]
        public async Task SetAccoutType()
        {
            // Takes no input and returns no body; the whole operation happens inside the service.
            await _service.SetAccoutType();
        }

        [HttpGet]
        public async Task<List<FieldValues>> GetAccountFieldValues([Required] string tableName, [Required] string fields)
        {
            // Both tableName and fields are required and forwarded as given.
            return await _service.GetAccountFieldValues(tableName,fields);
        }



    }
}
