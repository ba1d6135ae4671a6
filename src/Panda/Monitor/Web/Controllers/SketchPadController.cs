/*
 * Exposes sketch-pad (画板) management over HTTP. It covers type listing and saving, paged and
 * filtered sketch-pad queries, saving and deleting, zip export and import, preview and content
 * retrieval, usage records, and editor text resources. Every action passes its bound parameters to
 * the injected ISketchPadService and returns the service's result, so the controller keeps no
 * state beyond that reference. Its own logic is limited to two things: clearing the site code on
 * two read actions when a configuration switch and an "IsYanshi" request header both allow it, and
 * choosing content types and download names for file responses.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.ConfCenter;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;
using Microsoft.AspNetCore.Cors;

namespace Panda.Monitor.Web.Controllers
{
    /// <summary>
    /// 画板管理
    /// </summary>
    [SwaggerTag("画板管理")]
    [APIGroup("configuration")]
    public class SketchPadController : BaseApiController
    {
        /// <summary>
        /// Supplied by dependency injection; every action delegates to this one service.
        /// </summary>
        private readonly ISketchPadService _sketchPadService;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="sketchPadService"></param>
        public SketchPadController(ISketchPadService sketchPadService)
        {
            _sketchPadService = sketchPadService;
        }

        /// <summary>
        /// 画板类型列表
        /// </summary>
        /// <returns></returns>
        [HttpGet("/SketchPadType/List")]
        public PagedList<SketchPadType> GetTypeList(int pageSize, int pageIndex)
        {
            // Query-string values bind by parameter name, so this action taking pageSize before
            // pageIndex, unlike GetSketchPadList, makes no difference to HTTP callers.
            return _sketchPadService.GetTypeList(pageSize, pageIndex);
        }


        /// <summary>
        /// 添加或修改类型
        /// </summary>
        /// <param name="sketchPadType"></param>
        /// <returns></returns>
        [HttpPost("/SketchPadType/Save")]
        public async Task Save([FromBody] SketchPadType sketchPadType)
        {
            await _sketchPadService.SaveSketchPadType(sketchPadType);
        }

        /// <summary>
        /// 分页获取画板列表
        /// </summary>
        /// <returns></returns>
        [HttpGet("/SketchPad/List")]
        public PagedList<SketchPadQueryModel> GetSketchPadList(int pageIndex, int pageSize, string siteCode, bool? isTemplate, string name, string dimension, string queryInfo, string siteInfo, int typeID, string version)
        {
            // The site filter is dropped only when the configuration switch is on, the request
            // carries an "IsYanshi" header, and that header converts to true; in every other case
            // the caller's siteCode reaches the service unchanged.
            if (ConfigPath.IsOpenYanshi)
            {
                if (HttpContext.Request.Headers.ContainsKey("IsYanshi"))
                {
                    bool isYanshi = HttpContext.Request.Headers["IsYanshi"].ToBool();
                    if (isYanshi)
                    {
                        // For example, with the switch on and the header "IsYanshi: true", a
                        // request for siteCode=A reaches the service with a null site code
                        // instead.
                        siteCode = null;
                    }
                }
            }
            // typeID is a non-nullable int, so an absent query value binds as 0 before being
            // forwarded with the other nine filters.
            return _sketchPadService.GetSketchPadList(pageIndex, pageSize, siteCode, isTemplate, name, dimension,queryInfo, siteInfo,typeID,version);
        }
        /// <summary>
        /// 获取所有点位信息
        /// </summary>
        /// <returns></returns>
        [HttpGet("/SketchPad/PointDetails")]
        public async Task<IEnumerable<SketchpadDetailListDTO>> GetPointDetails()
        {
            return await _sketchPadService.GetPointDetails();
        }
        /// <summary>
        /// 获取设备类型名称
        /// </summary>
        /// <returns></returns>
        [HttpGet("/SketchPad/DeviceTypeName")]
        public async Task<IEnumerable<DeviceTypeDTO>> SketchpadByDeviceTypeName()
        {
            return await _sketchPadService.SketchpadByDeviceTypeName();
        }

        /// <summary>
        /// 修改保存或添加保存
        /// </summary>
        /// <param name="sketchPad"></param>
        /// <returns></returns>
        [HttpPost("/SketchPad/SaveSketchPad")]
        public async Task<string> SaveSketchPad([FromForm] SketchPadSaveDTO sketchPad)
        {
            // [FromForm] binds the DTO from a form post rather than a JSON body, and the service's
            // message string becomes the response body as is.
            string message = await _sketchPadService.SaveSketchPad(sketchPad);
            return message;
        }


        /// <summary>
        /// 批量删除画板
        /// </summary>
        /// <param name="ids"></param>
        /// <returns></returns>
        [HttpGet("/SketchPad/DeleteByID")]
        public async Task DeleteByID(string ids)
        {
            // The ids string is forwarded unparsed; the controller does no splitting or checking
            // of it.
            await _sketchPadService.DeleteByID(ids);
        }

        /// <summary>
        /// 批量导出画板
        /// </summary>
        /// <param name="Ids"></param>
        /// <returns></returns>
        [HttpGet("/SketchPad/Export")]
        public async Task<IActionResult> Export(string Ids)
        {
            //获取zip文件流
            var result = await _sketchPadService.Export(Ids);
            // The download name is the current local time in the server culture's default format
            // plus ".zip", so its exact shape depends on culture settings.
            return File(result, "application/octet-stream", DateTime.Now.ToString() + ".zip");
        }


        /// <summary>
        /// 画板上传
        /// </summary>
        /// <param name="importZip"></param>
        /// <returns></returns>
        [HttpPost("/SketchPad/Import")]
        [DisableRequestSizeLimit]
        public async Task Import([FromForm] ImportZip importZip)
        {
          // [DisableRequestSizeLimit] lifts the server's request-body size cap for this action so
          // large zip uploads are accepted.
          await _sketchPadService.Import(importZip);
        }

        /// <summary>
        /// 案例模板
        /// </summary>
        /// <param name="Id"></param>
        /// <returns></returns>
        [HttpGet("/SketchPad/CaseTemplate")]
        public async Task CaseTemplate(int Id)
        {
            await _sketchPadService.CaseTemplate(Id);
        }



        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="dimension"></param>
        /// <param name="threeName"></param>
        /// <param name="typeId"></param>
        /// <param name="panoramicModel"></param>
        /// <returns></returns>
        [HttpGet("/SketchPad/Edit")]
        public async Task Edit(int id,string name, string dimension, string threeName, string typeId, string panoramicModel)
        {
            await _sketchPadService.Edit(id, name, dimension, threeName, typeId, panoramicModel);
        }

        /// <summary>
        /// 画板预览
        /// </summary>
        /// <param name="dimension">维度</param>
        /// <param name="siteCode">站点Code</param>
        /// <param name="fileName">文件名称</param>
        /// <returns></returns>
        [HttpGet("/SketchPad/Preview/{dimension}/{siteCode}/{fileName}")]
        [ResponseCache(Duration = 30)]
        public async Task<Stream> PreviewSketch(string dimension, string siteCode, string fileName)
        {
            // The service's bytes are wrapped in a MemoryStream that MVC writes as the body; the
            // ResponseCache attribute marks the response cacheable for 30 seconds, which the
            // response-caching middleware added in Startup can honour.
            return new MemoryStream( await _sketchPadService.GetSketchAsBytes(dimension, siteCode, fileName));
        }

        /// <summary>
        /// 获取画板内容
        /// </summary>
        /// <param name="dimension"></param>
        /// <param name="siteCode"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<string> SketchContent(string dimension, string siteCode, string fileName)
        {
            //延时推流-无需鉴权
            if (ConfigPath.IsOpenYanshi)
            {
                if (HttpContext.Request.Headers.ContainsKey("IsYanshi"))
                {
                    // Same rule as GetSketchPadList: only the switch plus an "IsYanshi" header
                    // converting to true makes the service receive a null site code.
                    bool isYanshi = HttpContext.Request.Headers["IsYanshi"].ToBool();
                    if (isYanshi)
                    {
                        siteCode = null;
                    }
                }
            }
            // Returns the content as a string, whereas PreviewSketch streams bytes for the same
            // three identifiers.
            return await _sketchPadService.GetSketchAsContent(dimension, siteCode, fileName);
        }


        /// <summary>
        /// 画板管理数据查询(模糊查询画板名称)
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<SketchpadManageDataDto>> SketchpadManageData(string name)
        {
            return await _sketchPadService.SketchpadManageData(name);
        }
        /// <summary>
        /// 保存画板记录
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        [HttpPost]
        [DisableCors]// 组件调用用无需鉴权
        public async Task<bool> SaveSketchPadRecord([FromBody] SketchPadRecord record)
        {
            // [DisableCors] keeps the CORS policy registered in Startup from being applied to this
            // action; the service's boolean is returned directly.
            return await _sketchPadService.SaveSketchPadRecord(record);
        }

        /// <summary>
        /// 获取画板使用记录-分页
        /// </summary>
        /// <param name="query"></param>
        /// <returns></returns>
        [HttpPost]
        [DisableCors]//watchman 读取数据
        public async Task<PagedList<SketchPadRecord>> GetSketchPadRecordPages([FromBody] Q_SketchPad query)
        {
            // The query is posted as a JSON body even though this is a read, and CORS is disabled
            // here just as for SaveSketchPadRecord.
            return await _sketchPadService.GetSketchPadRecordPages(query);
        }

        /// <summary>
        /// 上传-编辑器文字资源
        /// </summary>
        /// <param name="model"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task SaveResource([FromForm] ResourceModel model)
        {
             await _sketchPadService.SaveResource(model);
        }

        /// <summary>
        /// 查询上传的resource数据
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<ResourceModel>> GetResourceList(string name)
        {
            return await _sketchPadService.GetResources(name);
        }

        /// <summary>
        /// 资源预览
        /// </summary>
        /// <param name="Name"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<Stream> PreviewResource([Required] string Name)
        {
            // The type is chosen from the name's ending alone, and the check is case-sensitive:
            // "logo.svg" gives image/svg+xml, while "logo.png" or "LOGO.SVG" fall back to
            // application/octet-stream.
            Response.ContentType = Name.EndsWith("svg") ? "image/svg+xml" : "application/octet-stream";
            return new MemoryStream(await _sketchPadService.Preview(Name));
        }

    }
}
