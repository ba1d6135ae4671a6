/*
 * Declares water-quality operations: record schemes, standards, report templates and their
 * per-scheme settings, sample and test statistics, sample-record paging and editing, and four
 * report generators keyed by record ID.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IWaterQualityService
{
    Task<string> EditReportScheme(RecordScheme scheme);
    Task<List<RecordScheme>> GetRecordSchemes(string schemeName, string UseScope);
    Task<List<WaterStandard>> GetWaterStandard();
    Task<List<ReportTemplate>> GetReportTemplates(string name, int schemeId, string assignmentType);
    Task EditchemeTemplateParam(ReportSettingModel m);
    Task<List<ReportSettings>> GetSchemeTemplateParam(int schemeId);
    Task<string> GetWaterSimblyResult(string time, string type);
    Task<SampleResultStatic> GetSampleResultStatic(string bussinessQuery, string sampleQuery, DateTime? dateFrom, DateTime? dateTo, int? pageIndex, int? pageSize, bool userAccess, int userID);
    Task<WataerStatic> GetWaterTestStaic(string type, string deviceType, bool userAccess, int userID);
    Task<PagedList<WaterStaicDetail>> GetWaterTestPageList(WaterStaticQuery q);
    Task<PagedList<TestTaskInfo>> GetSampleRecord(Q_Record m);
    /// <summary>
    /// This is the one synchronous member. It returns void, so any failure surfaces as a direct
    /// exception rather than through a Task.
    /// </summary>
    void EditSampleRecord(TestTaskInfo info);
    Task DelSampleRecord(int id);
    /// <summary>
    /// Each generator takes isPdf and returns a string; GreateWaterAppx also takes appxName.
    /// </summary>
    Task<string> GreateWaterTestedReport(int recordID, bool isPdf);
    Task<string> GreateWaterTesteFormat(int recordID, bool isPdf);
    Task<string> GreateWaterAppx(int recordID, bool isPdf, string appxName);
    Task<string> GreateWaterReport(int recordID, bool isPdf);
}
