/*
 * Constructing an instance blocks the calling thread for 20 milliseconds.
 */
using System.Threading;


namespace nDeviceCPPExtract
{
    public class Testt
    {
        public int a;
        public Testt()
        {
            Thread.Sleep(20);
        }
    }
}
