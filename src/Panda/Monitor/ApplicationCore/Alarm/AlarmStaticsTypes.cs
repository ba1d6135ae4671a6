namespace Panda.Monitor.ApplicationCore
{
    public class AlarmAdvice
    {
    }

    public class AlarmYoY
    {
    }

    public class AlarmFaultModel
    {
    }

    public class Evaluation
    {
    }

    public class AlarmCountStatics
    {
    }

    public class AlarmStatics
    {
    }
}
