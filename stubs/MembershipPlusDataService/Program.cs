// Stand-in for the remote membership data service, which can't be had: the console entry,
// `mono MembershipPlusDataService.exe <base address>`, serves until the process is stopped.
using System;
using System.Threading;

namespace MembershipPlusDataService
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: mono MembershipPlusDataService.exe <base address, e.g. http://127.0.0.1:8090/>");
                return 1;
            }
            DataServiceHost host = new DataServiceHost();
            host.Start(args[0]);
            Console.WriteLine("Membership data service stand-in at " + args[0].TrimEnd('/') + DataServiceHost.ServicePath + " (Ctrl+C stops it)");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
