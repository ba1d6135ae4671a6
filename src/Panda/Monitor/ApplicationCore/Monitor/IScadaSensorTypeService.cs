using System.Collections.Generic;
using System.Threading.Tasks;

namespace Panda.Monitor.ApplicationCore
{
    public interface IScadaSensorTypeService
    {
        Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id);
    }
}
