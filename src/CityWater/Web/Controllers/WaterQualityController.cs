/*
 * Serves water-quality endpoints: recording schemes with their report templates and settings,
 * water standards, sample and test statistics, sample-submission records, and generation of
 * reports, formats and appendices for a record. Every action forwards its arguments to the
 * injected quality service and returns whatever the service produces. None of them transforms
 * input or output. The generation actions take a record id and an isPdf flag and return a string
 * from the service.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;
using Swashbuckle.AspNetCore.Annotations;

namespace CityWater.Web.Controllers
{
    [SwaggerTag("水质")]
    [APIGroup("Monitor")]
    public class WaterQualityController : BaseApiController
    {
        /// <summary>
        /// Set in the constructor and shared by all actions; nothing else writes it.
        /// </summary>
        private IWaterQualityService _qualityService;

        public WaterQualityController(IWaterQualityService qualityService)
        {
            _qualityService = qualityService;

        }

        /// <summary>
        /// 方案录入编辑
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<string> EditReportScheme([Required,FromBody]RecordScheme scheme)
        {
            // The scheme must be present in the body, and the returned string comes from the
            // service unchanged.
            return await _qualityService.EditReportScheme(scheme);
        }

        [HttpGet]
        public async Task<List<RecordScheme>> GetRecordSchemes(string schemeName, string UseScope)
        {
            // Both filters are optional and passed on as given, including null.
            return await _qualityService.GetRecordSchemes(schemeName, UseScope);
        }


        [HttpGet]
        public async Task<List<WaterStandard>> GetWaterStandard()
        {
            // Takes no parameters, so every caller receives the same list the service returns.
            return  await _qualityService.GetWaterStandard();
        }

        [HttpGet]
        public async Task<List<ReportTemplate>> GetReportTemplates(string name, [Required] int schemeId, string assignmentType= "方案录入")
        {
            // schemeId is required, while assignmentType falls back to a fixed default when the
            // query omits it.
            return await _qualityService.GetReportTemplates(name, schemeId,assignmentType);
        }

        [HttpPost]
        public async Task EditchemeTemplateParam([Required,FromBody]ReportSettingModel m)
        {
            // Saves template settings from the body. GetSchemeTemplateParam reads them back for a
            // scheme.
            await _qualityService.EditchemeTemplateParam(m);
        }

        [HttpGet]
        public async Task<List<ReportSettings>> GetSchemeTemplateParam([Required]int schemeId)
        {
            return await _qualityService.GetSchemeTemplateParam(schemeId);
        }

        [HttpGet]
        public async Task<string> GetWaterSimblyResult(string time,[Required] string type)
        {
            // time may be omitted and is then passed as null; type is required.
            return await _qualityService.GetWaterSimblyResult(time,type);
        }


        /// <summary>
        /// 检测数据统计
        /// </summary>
        /// <param name="bussinessQuery">业务区 相关的过滤条件</param>
        /// <param name="sampleQuery">样品区 相关的过虑条件，现可不用填</param>
        /// <param name="dateFrom">查询起时间</param>
        /// <param name="dateTo">查询止时间,没有传递筛选条件时，默认 取dateTo前面的一个月（简单地取前30天）作为查询条件</param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo, int? pageIndex, int? pageSize,bool userAccess,int userID)
        {
            // The nullable dates and paging values are forwarded as null when absent, leaving
            // defaults to the service. userAccess comes before userID here, in both this action's
            // signature and the service call.
            return await _qualityService.GetSampleResultStatic(bussinessQuery, sampleQuery, dateFrom, dateTo, pageIndex, pageSize, userAccess, userID);
        }

        /// <summary>
        /// 水质检测统计
        /// </summary>
        /// <param name="type"></param>
        /// <param name="deviceType"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<WataerStatic> GetWaterTestStaic(string type, [Required] string deviceType, bool userAccess, int userID)
        {
            // type is optional, while deviceType is required.
            return await _qualityService.GetWaterTestStaic(type, deviceType, userAccess, userID);
        }

        /// <summary>
        /// 水质检测统计
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<WaterStaicDetail>> GetWaterTestPageList([FromBody] WaterStaticQuery q)
        {
            // The query object comes from the JSON body, hence POST despite the Get prefix.
            return await _qualityService.GetWaterTestPageList(q);
        }

        /// <summary>
        /// 送检记录
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<TestTaskInfo>> GetSampleRecord([FromBody] Q_Record m)
        {
            // The paging and filters for the record list travel in the body object.
            return await _qualityService.GetSampleRecord(m);
        }


        /// <summary>
        /// 送检编辑
        /// </summary>
        /// <param name="info"></param>
        [HttpPost]
        public void EditSampleRecord([FromBody][Required] TestTaskInfo info)
        {
            // This action is synchronous and returns no value, so nothing from the service call
            // reaches the response.
            _qualityService.EditSampleRecord(info);
        }

        /// <summary>
        /// 送检删除
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task DelSampleRecord([Required]int id)
        {
            // Deletes the record with the given id through a GET request.
            await _qualityService.DelSampleRecord(id);
        }

        /// <summary>
        /// 生成报告单
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<string> GreateWaterTestedReport(int recordID, bool isPdf)
        {
            // recordID binds as 0 when absent, and isPdf as false.
            return await _qualityService.GreateWaterTestedReport(recordID, isPdf);

        }

        /// <summary>
        /// 生成格式
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<string> GreateWaterTesteFormat(int recordID, bool isPdf)
        {
            // Takes the same inputs as the report action; only the service method differs.
            return await _qualityService.GreateWaterTesteFormat(recordID, isPdf);
        }



        /// <summary>
        /// 生成附件
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<string> GreateWaterAppx(int recordID, bool isPdf,string appxName= "水质检验方法仪器")
        {
            // appxName falls back to a fixed appendix name when the query does not supply one.
            return await _qualityService.GreateWaterAppx(recordID, isPdf, appxName);
        }



        /// <summary>
        /// 生成报表
        /// </summary>
        /// <param name="recordID"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<string> GreateWaterReport(int recordID, bool isPdf)
        {
            // The last of the four generators, each keyed by recordID and isPdf.
            return await _qualityService.GreateWaterReport(recordID, isPdf);

        }

    }
}
