namespace Panda.Monitor.Infrastructure;

public partial class BaseDBContext
{
    public DbSet<ModelType> ModelType { get; set; }
    public DbSet<ModelListDTO> ModelFile { get; set; }
}
