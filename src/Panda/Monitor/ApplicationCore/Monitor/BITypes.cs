namespace Panda.Monitor.ApplicationCore
{
    public class MinDatas
    {
    }
}
