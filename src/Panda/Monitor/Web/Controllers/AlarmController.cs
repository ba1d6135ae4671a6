/*
 * Exposes the alarm module over HTTP as a thin layer over IAlarmService. Each action forwards its
 * bound parameters to the matching service method and returns the result unchanged. The controller
 * holds no state except that injected service. Three actions add logic of their own:
 * CheckAlarmListener combines two status checks, ChangeToIOTAlarm runs an ordered switch with a
 * rollback step, and the two alarm-record queries turn a missing user id into -1.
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
    ///     报警管理API
    /// </summary>
    [SwaggerTag("报警管理")]
    [APIGroup("Security")]
    public class AlarmController : BaseApiController
    {
        /// <summary>
        /// Every action goes through this service. The constructor sets it once and this class
        /// never reassigns it.
        /// </summary>
        private IAlarmService _alarmService;//报警服务

        /// <summary>
        /// ASP.NET Core's dependency injection supplies the service when it builds the controller
        /// for each request.
        /// </summary>
        public AlarmController(IAlarmService alarmService)
        {
            _alarmService = alarmService;
        }

        #region API群-报警策略

        /// <summary>
        /// 增加报警策略名称
        /// </summary>
        [HttpPost]
        public async Task<int> InsertAlarmSchemeName([FromBody][Required] AlarmSchem schem)
        {
            // The body must be present. The int the service returns goes straight back to the
            // caller.
            return await _alarmService.InsertAlarmSchemeName(schem);
        }

        /// <summary>
        /// 保存报警策略明细
        /// </summary>
        [HttpPost]
        public async Task SaveAlarmInfoDetail([FromBody] AlarmInfoDetail detail)
        {
            // Takes the same AlarmInfoDetail shape as UpdateAlarmInfoDetail, but saving returns
            // nothing while updating passes back the service's string.
            await _alarmService.SaveAlarmInfoDetail(detail);
        }

        /// <summary>
        /// 修改报警策略明细
        /// </summary>
        [HttpPost]
        public async Task<string> UpdateAlarmInfoDetail([FromBody] AlarmInfoDetail detail)
        {
            return await _alarmService.UpdateAlarmInfoDetail(detail);
        }

        /// <summary>
        /// 删除报警策略
        /// </summary>
        [HttpGet]
        public async Task DeleteAlarmScheme([Required]int id)
        {
            // Delete, stop and start each take the scheme id as a plain GET parameter, so these
            // state changes arrive as GET requests.
            await _alarmService.DeleteAlarmScheme(id);
        }

        /// <summary>
        /// 暂停报警策略
        /// </summary>
        [HttpGet]
        public async Task StopAlarmScheme([Required]int id)
        {
            await _alarmService.StopAlarmScheme(id);
        }

        /// <summary>
        /// 开启报警策略
        /// </summary>
        [HttpGet]
        public async Task StartAlarmScheme([Required]int id)
        {
            await _alarmService.StartAlarmScheme(id);
        }

        /// <summary>
        /// 查询报警策略列表
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmSchemeInfo>> GetAlarmSchemeList(string deviceType, string alarmType, string name, string devicecodes,string groupNames)
        {
            // None of the five filters is required, so any of them may reach the service as null.
            // They are forwarded in the order they are declared.
            return await _alarmService.GetAlarmSchemeList(deviceType, alarmType, name, devicecodes, groupNames);

        }

        #endregion

        #region API群—报警规则

        /// <summary>
        /// 查询传感器报警阈值
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<SensorAlarmInfo>> GetSensorAlarmRule([Required]string deviceCode, [Required]string indexName)
        {
            // Both the device code and the index name must be supplied to look up the thresholds.
            return await _alarmService.GetSensorAlarmRule(deviceCode, indexName);
        }

        /// <summary>
        /// 查询设备报警规则
        /// </summary>
        [HttpGet]
        public async Task<List<AlarmReturnInfo>> GetDeviceAlarmRule(string deviceType)
        {
            // deviceType is optional here and is passed on even when null.
            return await _alarmService.GetDeviceAlarmRule(deviceType);
        }

        /// <summary>
        /// 获取指定传感器的通过率
        /// </summary>
        [HttpGet]
        public async Task<double> GetSensorPassRate([Required]DateTime dateFrom, [Required]DateTime dateTo, string deviceCodes, string sensorIds)
        {
            // The controller declares the dates first, but the service takes the device codes and
            // sensor ids first, so the arguments are reordered here. Keep this mapping if either
            // signature changes.
            return await _alarmService.GetSensorPassRate(deviceCodes, sensorIds, dateFrom, dateTo);
        }
        #endregion

        #region API群-报警策略明细

        /// <summary>
        /// 查询报警策略明细列表
        /// </summary>
        [HttpGet]
        public async Task<List<AlarmInfoDetail>> GetAlarmSchemeDetail([Required]int id)
        {
            return await _alarmService.GetAlarmSchemeDetail(id);
        }

        /// <summary>
        /// 根据设备编号，指标名称获取测点列表
        /// </summary>
        [HttpPost]
        public async Task<List<string>> GetTagNameList([FromBody] IndecatorM model)
        {
            // The indicator model comes from the request body, which is why this lookup is a POST.
            return await _alarmService.GetTagNameList(model);
        }

        #endregion

        #region API群-报警事件
        /// <summary>
        /// 查询报警事件类型
        /// </summary>
        [HttpGet]
        public async Task<List<AlarmEvent>> GetAlarmEventTypeList()
        {
            return await _alarmService.GetAlarmEventTypeList();
        }

        /// <summary>
        /// 刷新报警联系人缓存
        /// </summary>
        [HttpGet]
        public async Task<bool> AlertCacheUsers()
        {
            // Returns the service's bool directly, with no check or retry here.
            return await _alarmService.AlertCacheUsers();
        }

        /// <summary>
        /// 离线报警缓存自动转入报警工单
        /// </summary>
        [HttpGet]
        public async Task AutoTurnToRepairOrder()
        {
            // Takes no input; the service decides which offline alarms to move into work orders.
            await _alarmService.AutoTurnToRepairOrder();
        }

        #region 实时报警监听

        /// <summary>
        /// 查询是否有实时报警监听进程
        /// </summary>
        [HttpGet]
        public async Task<bool> CheckAlarmListener()
        {
            // This default is always overwritten by one of the two branches below.
            var m = false;

            // If the IoT source reports true, IsJobStart is never called, so the result is the
            // same as IsIOTAlarm() || IsJobStart().
            if (await _alarmService.IsIOTAlarm())
            {
                m = true;
            }
            else
            {
                m = await _alarmService.IsJobStart();

            }

            return m;
        }

        /// <summary>
        /// 根据IoT配置项注册或修改对应的报警监听
        /// </summary>
        [HttpGet]
        public async Task RegAlarmListener()
        {
            // Registering, deleting and ending listeners take no parameters; which listeners are
            // affected is decided inside the service.
            await _alarmService.RegAlarmListener();
        }

        /// <summary>
        /// 删除IoT实时报警监听
        /// </summary>
        [HttpGet]
        public async Task DeleteAlarmListener()
        {
            await _alarmService.DeleteAlarmListener();
        }

        /// <summary>
        /// 关闭实时报警监听
        /// </summary>
        [HttpGet]
        public async Task EndAlarm()
        {
            await _alarmService.EndAlarm();
        }

        /// <summary>
        /// 判断当前是否是由IoT物联报警
        /// </summary>
        [HttpGet]
        public async Task<bool> IsIOTAlarm()
        {
            return await _alarmService.IsIOTAlarm();
        }

        /// <summary>
        /// 切换报警源头
        /// </summary>
        [HttpGet]
        public async Task ChangeToIOTAlarm()
        {
            // The order matters: the IoT alarm must start before the database job is stopped, and
            // a failed start ends the switch before anything else has changed.
            if (!await _alarmService.StartIOTAlarm())
            {
                //物联报警模式启动失败！
                throw new Exception("启动物联报警服务失败！");
            }
            // Any status code other than "0000" counts as a failure to stop the job.
            var status = await _alarmService.StopDBJob();
            if (status.statusCode != "0000")
            {
                // The IoT alarm started above is stopped again before the error is thrown, so a
                // failed switch does not leave it running.
                await _alarmService.StopIOTAlarm();
                //关闭服务失败
                throw new Exception(status.errMsg);
            }
            // Runs only after both earlier steps have succeeded; a throw from either step means
            // the trigger is never disabled.
            await _alarmService.DisableTrigger();
        }

        #endregion

        /// <summary>
        ///  查询报警记录
        /// </summary>
        [HttpGet]
        public async Task<List<AlarmRecord>> GetAlarmRealTime([Required]string deviceType, [Required]string level, [Required]string type, int? userID, string dateFrom, string dateTo, string code, bool userAccess)
        {
            // A missing userID becomes -1. For example, no userID in the query gives -1, while
            // userID=5 gives 5.
            int realUserID = -1;
            if(userID != null)
            {
                realUserID = (int)userID;
            }
            return await _alarmService.GetAlarmRealTime(deviceType, level, type, realUserID, dateFrom, dateTo, code, userAccess);
        }

        /// <summary>
        ///  查询报警记录（分页）,
        /// </summary>
        [HttpGet]
        public async Task<PagedList<AlarmRecord>> GetAlarmRealTimeV3([Required]string deviceType, [Required]string level, [Required]string type, int? userID, string dateFrom, string dateTo, string code, bool userAccess,bool isFocus,int pageIndex,int pageSize, string sortFields, string direction, bool isMarks, string name, bool isIgnoreAlertFeedBack)
        {
            // The same null-to-minus-one rule as GetAlarmRealTime applies before the paged query
            // is built.
            int realUserID = -1;
            if (userID != null)
            {
                realUserID = (int)userID;
            }
            // Paging values, sort field and direction are forwarded without any range or format
            // check in this method.
            return await _alarmService.GetAlarmRealTimeV3(deviceType, level, type, realUserID, dateFrom, dateTo, code, userAccess, isFocus, pageIndex, pageSize, sortFields, direction, isMarks, name, isIgnoreAlertFeedBack);
        }

        /// <summary>
        ///  处理报警信息
        /// </summary>
        [HttpGet]
        public async Task AddAlarmFeedBack([Required]int alertID, [Required] string userName, [Required]string words, bool IsTransWorkOrder)
        {
            // The transfer-to-work-order flag is optional; when it is absent, a bool binds as
            // false.
            await _alarmService.AddAlarmFeedBack(alertID, userName, words, IsTransWorkOrder);//添加报警反馈
        }

        /// <summary>
        /// 报警处置建议
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmAdvice>> GetAlarmAdvice([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            // This action and the statistics actions after it take userID as a plain int, so an
            // absent value binds as 0 rather than the -1 used by the alarm-record queries.
            return await _alarmService.GetAlarmAdvice(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 报警概况
        /// </summary>
        [HttpGet]
        public async Task<AlarmYoY> GetAlarmCompare([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, [Required]string dateType, int userID, bool userAccess)
        {
            // GetAlarmCompare and GetAlarmHistoryCurve also require dateType; the other statistics
            // actions take only the date range.
            return await _alarmService.GetAlarmCompare(deviceType, dateFrom, dateTo, dateType, userID, userAccess);
        }

        /// <summary>
        /// 风险故障排行榜
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmFaultRank([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            return await _alarmService.GetAlarmFaultRank(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 风险故障事件 等级名称,等级数量,说明
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskRank([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            return await _alarmService.GetAlarmRiskRank(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 风险报警建议
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskSuggestions([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            // All date bounds in these statistics actions stay strings and are parsed, if at all,
            // by the service, unlike GetSensorPassRate, which binds DateTime.
            return await _alarmService.GetAlarmRiskSuggestions(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 风险报警因素 样本站点数,报警报表数,故障总数(%),报警总数(%),高风险报警数(%),其他报警数(%)
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmFaultModel>> GetAlarmRiskFactor([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            return await _alarmService.GetAlarmRiskFactor(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 报警监管能力评估,综合评估:能力,人员能力,技术能力,设施能力,管理能力
        /// </summary>
        [HttpGet]
        public async Task<Evaluation> GetCapabilityEvaluation([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            return await _alarmService.GetCapabilityEvaluation(deviceType, dateFrom, dateTo, userID, userAccess);
        }

        /// <summary>
        /// 报警统计数量趋势图（当前、环比、同比）
        /// </summary>
        [HttpGet]
        public async Task<IEnumerable<AlarmCountStatics>> GetAlarmHistoryCurve([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, [Required]string dateType, int userID, bool userAccess)
        {
            return await _alarmService.GetAlarmHistoryCurve(deviceType, dateFrom, dateTo, dateType, userID, userAccess);
        }

        /// <summary>
        /// 报警统计查询，按报警类型统计
        /// </summary>
        [HttpGet]
        public async Task<AlarmStatics> GetAlarmTypeStatics([Required]string deviceType, [Required]string dateFrom, [Required]string dateTo, int userID, bool userAccess)
        {
            // Like the other statistics actions, this returns whatever aggregate the service
            // builds for the given device type and date range.
            return await _alarmService.GetAlarmTypeStatics(deviceType, dateFrom, dateTo, userID, userAccess);
        }
        #endregion
    }
}
