/*
 * Exposes inspection (巡检) scheme management over HTTP. It covers creating, editing, listing,
 * deleting and toggling schemes, reading a scheme's devices, running a scheme's job by hand, and
 * reading job logs and inspection records, with an export to file. Each action passes its bound
 * input to the injected IPatrolService and returns the service's result unchanged, so the
 * controller keeps no state of its own. ExportPatrolInfos is the only action that builds a value
 * itself: it turns four query parameters into the same query type that the paged record list
 * receives as a body.
 */
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Panda.Common;
using Panda.Monitor.ApplicationCore;
using Panda.Web;

namespace Panda.Monitor.Web
{
    /// <summary>
    /// 巡检
    /// </summary>
    [SwaggerTag("巡检")]
    [APIGroup("Patrol")]
    public class PatrolController : BaseApiController
    {
        /// <summary>
        /// Injected service that every action delegates to.
        /// </summary>
        private readonly IPatrolService _patrol;
        public PatrolController(IPatrolService patrol)
        {
            _patrol = patrol;
        }
        /// <summary>
        /// 添加巡检方案
        /// </summary>
        /// <param name="edit"></param>
        [HttpPost]
        public async Task AddInspectionScheme([FromBody] SchemeAdd edit)
        {
            await _patrol.AddInspectionScheme(edit);
        }
        /// <summary>
        /// 编辑巡检方案
        /// </summary>
        /// <param name="info"></param>
        [HttpPost]
        public async Task EditInspectionScheme([FromBody] SchemeInfo info)
        {
            await _patrol.EditInspectionScheme(info);
        }
        /// <summary>
        /// 巡检方案列表
        /// </summary>
        /// <param name="schemeName"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName)
        {
           // schemeName is forwarded as given, including null when the query string omits it.
           return await _patrol.GetInspectionSchemeList(schemeName);
        }
        /// <summary>
        /// 获取方案设备
        /// </summary>
        /// <param name="schemeId"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<PatrolDevices> GetSchemeDevices(int schemeId)
        {
            return await _patrol.GetSchemeDevices(schemeId);
        }
        /// <summary>
        /// 删除巡检方案
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task DelInspectionScheme(int id)
        {
            await _patrol.DelInspectionScheme(id);
        }

        /// <summary>
        /// 获取巡检方案信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<SchemeInfo> GetInspectionSchemeInfo([Required] int id)
        {
            return await _patrol.GetInspectionSchemeInfo(id);
        }
        /// <summary>
        /// 设置方案开关状态
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        public async Task SettingInspectionSchemeState([Required] int id)
        {
            // Only the id is sent and no target state is passed, so the resulting state is decided
            // by the service.
            await _patrol.SettingInspectionSchemeState(id);
        }
        /// <summary>
        /// 手动执行巡检job
        /// </summary>
        /// <param name="schemeId"></param>
        /// <param name="isAuto"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task ExcutePatrolJob([Required] int schemeId, bool isAuto = true)
        {
            // isAuto defaults to true when the query string leaves it out, so a call carrying only
            // schemeId runs with isAuto true; sending isAuto=false is the only way to change that.
            await _patrol.ExcutePatrolJob(schemeId, isAuto);
        }
        /// <summary>
        /// 获取定时job日志
        /// </summary>
        /// <param name="schemeIds"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds)
        {
            // schemeIds arrives as one string and is forwarded unparsed.
            return await _patrol.GetPatrolJobLogs(schemeIds);
        }
        /// <summary>
        /// 获取巡检记录
        /// </summary>
        /// <returns></returns>
        [HttpPost]
        public async Task<PagedList<PatrolRecord>> GetPartrolRecordList([FromBody] Q_PatrolRecord q)
        {
            // The filters arrive as a JSON body, which is why this read uses POST.
            return await _patrol.GetPartrolRecordList(q);
        }
        /// <summary>
        /// 导出巡检记录数据
        /// </summary>
        /// <param name="dateFrom"></param>
        /// <param name="dateTo"></param>
        /// <param name="schemeName"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        [HttpGet]
        public async Task<FileStreamResult> ExportPatrolInfos(DateTime? dateFrom, DateTime? dateTo,string schemeName,bool? result)
        {
            // Only these four filters are set; every other member of Q_PatrolRecord keeps its
            // default, and the nullable dates and result stay null when omitted from the query.
            var model = new Q_PatrolRecord
            {
                dateFrom = dateFrom,
                dateTo = dateTo,
                schemeName = schemeName,
                result=result
            };
            var m = await _patrol.ExportPartrolRecordList(model);
            // Both the stream and the download name come from the service's result; the content
            // type, charset included, is sent to the client as written.
            return File(m.stream, "application/octet-stream;charset=UTF-8", m.fileName);
        }
        /// <summary>
        /// 获取巡检记录详情
        /// </summary>
        /// <param name="q"></param>
        /// <returns></returns>
        [HttpPost]
        public async Task<List<PatrolDetail>> GetPatrolRecordDetail([FromBody] Q_PatrolDetail q)
        { 
            // As with the record list, the detail query is posted as a JSON body.
            return await _patrol.GetPatrolRecordDetail(q);
        }
       
    }
}
