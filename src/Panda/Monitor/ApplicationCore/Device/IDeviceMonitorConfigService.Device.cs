/*
 * Adds to the partial monitor config interface a quota lookup by account name and address scheme,
 * with a flag.
 */
namespace Panda.Monitor.ApplicationCore;

public partial interface IDeviceMonitorConfigService
{
    Task<IEnumerable<Quota>> GetQuotaListByAccountNameAsync(string accountName, string addrSchemeID, bool flag);
}
