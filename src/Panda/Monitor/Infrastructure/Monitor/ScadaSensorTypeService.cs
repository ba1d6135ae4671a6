using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Panda.Monitor.ApplicationCore;

namespace Panda.Monitor.Infrastructure
{
    public class ScadaSensorTypeService : IScadaSensorTypeService
    {
        private readonly BaseDBContext _db;

        public ScadaSensorTypeService(BaseDBContext db) => _db = db;

        public async Task<IEnumerable<ScadaSensorType>> GetSensorTypeListAsync(int? id) =>
            await _db.ScadaSensorType.Where(t => id == null || t.ID == id).ToListAsync();
    }
}
