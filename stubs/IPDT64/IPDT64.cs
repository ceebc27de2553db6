// Stand-in for a leftover diagnostic worker: it sleeps until it is ended.
using System.Threading;

class IPDT64
{
    static void Main()
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
