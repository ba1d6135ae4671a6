/*
 * Adds the sketch pad tables to the shared context: pad types, pads, pad records, resources, model
 * types and model files.
 */
namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<SketchPadType> SketchPadType { get; set; }
    public DbSet<SketchPad> SketchPad { get; set; }
    public DbSet<SketchPadRecord> SketchPadRecord { get; set; }
    public DbSet<ResourceModel> SketchPadResource { get; set; }
    public DbSet<ModelType> ModelType { get; set; }
    public DbSet<ModelListDTO> ModelFile { get; set; }
}
