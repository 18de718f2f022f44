// Stand-in for the TraceTool client library, which NuGet does not serve. The real library hands
// each trace to the TraceTool viewer, a separate desktop program; this one writes each trace as
// one line to standard error, so standard output keeps only the program's JSON.
namespace TraceTool
{
    public static class TTrace
    {
        public static readonly TraceSender Debug = new TraceSender();
    }

    public class TraceSender
    {
        public void Send(string msg)
        {
            System.Console.Error.WriteLine(msg);
        }

        public void Send(string msg, string msg2)
        {
            System.Console.Error.WriteLine(msg + " " + msg2);
        }
    }
}
