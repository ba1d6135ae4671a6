/*
 * Manages model types and model files: paged type listing, type create/edit/delete, model listing,
 * single and batch upload, deletion, zip export and import, and file preview and download. Every
 * action delegates to the injected model service. Only the file-returning actions add response
 * handling such as content type, file name and cache headers. Route templates that start with a
 * slash are absolute, so these actions answer at exactly those paths rather than under the
 * controller's route.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.FileProviders;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;

namespace Panda.Monitor.Web
{
    [SwaggerTag("模型管理")]
    [APIGroup("configuration")]
    public class ModelController : BaseApiController
    {
        /// <summary>
        /// Set once in the constructor and used by all actions.
        /// </summary>
        private readonly IModelService _modelService;
        public ModelController(IModelService modelService) 
        {
            _modelService = modelService;
        }

        #region 模型类型
        [HttpGet("/ModelType/List")]
        public async Task<PagedList<ModelTypeDTO>> GetModelTypeList(string name, int pageIndex, int pageSize) {
            return await _modelService.GetModelTypeList(name, pageIndex, pageSize);
        }

        [HttpGet("/ModelType/GetModelType")]
        public async Task<ModelType> GetModelType([Required] string name) {
            return await _modelService.GetModelTypeByName(name);
        }

        /// <summary>
        /// Creates a type through GET; creator is optional.
        /// </summary>
        [HttpGet("/ModelType/Add")]
        public async Task AddModelType([Required] string name, string creator) {
            await _modelService.AddModelType(name, creator);
        }

        [HttpGet("/ModelType/Edit")]
        public async Task UpdateModelType([Required] int id, [Required] string name, string editor) {
            await _modelService.UpdateModelType(id, name, editor);
        }

        [HttpGet("/ModelType/Delete")]
        public async Task DeleteModelType([Required] int id) {
            await _modelService.DeleteModelType(id);
        }

        #endregion


        #region 模型管理
        [HttpGet("/Model/ModelList")]
        public async Task<List<ModelListDTO>> GetModelList(string dimonsion, string type, string name) {
            return await _modelService.GetModelList(dimonsion, type, name);
        }

        /// <summary>
        /// DisableRequestSizeLimit lifts the server's request body limit, so large model files can
        /// be posted as form data.
        /// </summary>
        [HttpPost("/Model/Save")]
        [DisableRequestSizeLimit]
        public async Task SaveModel([FromForm] ModelUpload modelUpload) {
            await _modelService.SaveModel(modelUpload);
        }

        [HttpPost("/Model/BatchUpload")]
        [DisableRequestSizeLimit]
        public async Task BatchUploadModels([FromForm] string type, [FromForm] string dimension, List<IFormFile> files) {

            // type and dimension come from form fields, and the files from the multipart body.
            await _modelService.BatchSaveModel(type, dimension, files);
        }


        [HttpGet("/Model/Delete")]
        public async Task DeleteModel(string ids) {

            // ids is forwarded to the service as one raw string.
            await _modelService.DeleteModel(ids);
        }

        [HttpGet("/Model/Export")]
        public async Task<ActionResult> Export(string ids) {
            var fileStream = await _modelService.Export(ids);
            // The zip name is the server's local time in current-culture format, followed by .zip.
            return File(fileStream, "application/octet-stream", DateTime.Now.ToString() + ".zip");
        }

        [HttpPost("/Model/Import")]
        [DisableRequestSizeLimit]
        public async Task Import(IFormFile file) {
            await _modelService.Import(file);
        }


        /// <summary>
        /// Responses carry a one-hour Cache-Control max-age. HttpUtility.UrlDecode also turns any +
        /// in the name into a space.
        /// </summary>
        [HttpGet("/Model/Preview/{fileName}")]
        [ResponseCache(Duration = 3600)]
        public async Task<Stream> PreviewModel([Required] string fileName) {
            //模型参数传回来的 不解码的情况下是错的
            fileName = System.Web.HttpUtility.UrlDecode(fileName);
            // A case-sensitive suffix test: a.svg is served as image/svg+xml, but A.SVG as a
            // binary stream.
            Response.ContentType = fileName.EndsWith("svg") ? "image/svg+xml" : "application/octet-stream";
            // The whole model is loaded into memory and wrapped in a MemoryStream for the
            // response.
            return new MemoryStream(await _modelService.GetModelAsBytes("", "", fileName));
        }

        /// <summary>
        /// Cached for 60 seconds, with the cache varying by the id query key.
        /// </summary>
        [HttpGet]
        [ResponseCache(Duration = 60, VaryByQueryKeys = new[] { "id" })]
        public async Task<IActionResult> DownloadModel([Required] int id) {
            var model = await _modelService.GetModelAsId(id);
            // The file name comes from the stored model, not from the request.
            return File(model.bytes, "application/octet-stream", model.fileName);
        }
        #endregion
    }
}
