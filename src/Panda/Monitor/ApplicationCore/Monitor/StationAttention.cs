namespace Panda.Monitor.ApplicationCore;

public class StationAttention
{
    public int ID { get; set; }
    public int UserID { get; set; }
    public string DeviceCode { get; set; }
}
