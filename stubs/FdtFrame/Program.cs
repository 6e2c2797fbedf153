// Stand-in for an FDT 1.2 frame application: the start of the DTM (see FrameApplication).
using System;

namespace FdtFrame
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return new FrameApplication(Console.Out).Run(args);
        }
    }
}
