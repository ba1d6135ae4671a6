/*
 * Patrol scheme contract: adding, editing, listing, deleting and setting the state of schemes,
 * running jobs manually or automatically, and reading job logs, records, exports and per-device
 * details.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IPatrolService
{
    Task AddInspectionScheme(SchemeAdd edit);
    Task EditInspectionScheme(SchemeInfo info);
    Task<List<SchemeListResult>> GetInspectionSchemeList(string schemeName);
    Task<PatrolDevices> GetSchemeDevices(int schemeId);
    Task DelInspectionScheme(int id);
    Task<SchemeInfo> GetInspectionSchemeInfo(int id);
    Task SettingInspectionSchemeState(int id);
    /// <summary>
    /// isAuto is passed for each run, and PatrolRecord stores a flag of the same name.
    /// </summary>
    Task ExcutePatrolJob(int schemeId, bool isAuto);
    /// <summary>
    /// Takes the scheme ids as one string.
    /// </summary>
    Task<IEnumerable<PatrolJobLog>> GetPatrolJobLogs(string schemeIds);
    Task<PagedList<PatrolRecord>> GetPartrolRecordList(Q_PatrolRecord q);
    Task<(Stream stream, string fileName)> ExportPartrolRecordList(Q_PatrolRecord model);
    Task<List<PatrolDetail>> GetPatrolRecordDetail(Q_PatrolDetail q);
}
