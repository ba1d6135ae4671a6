/*
 * Point address lookups, either by version, id and device type or by device code and id.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IPointAddressEntryService
{
    Task<IEnumerable<PointAddressEntryModel>> GetPointAddressEntryModelAsync(int versionId, int id, string deviceType);
    Task<IEnumerable<PointAddressModel>> GetPointAddressModelAsync(string code, int id);
}
