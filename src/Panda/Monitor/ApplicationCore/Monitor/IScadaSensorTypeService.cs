/*
 * Returns SCADA sensor types. The id is nullable, so it can be left out.
 */
namespace Panda.Monitor.ApplicationCore;

public interface IScadaSensorTypeService
{
    Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id);
}
