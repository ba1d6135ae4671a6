namespace Panda.Monitor.ApplicationCore
{
    public class StationAttention
    {
        public int ID { get; set; }
    }
}
