namespace Panda.Monitor.ApplicationCore
{
    public class TotalLeakage
    {
    }

    public class LeakageData
    {
    }
}
