using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class ScadaSensorTypeService(BaseDBContext db) : IScadaSensorTypeService
    {
        public async Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id) =>
            await db.ScadaSensorType.Where(t => id == null || t.ID == id).ToListAsync();
    }
}
