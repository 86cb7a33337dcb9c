// Starts the stand-in for an Ellador device (Device.cs): ElladorDevice.exe <port> <data file>
using System;
using System.Threading;

namespace ElladorDevice
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: ElladorDevice.exe <port> <data file>");
                return 2;
            }
            int port = new Device(args[1]).Listen(int.Parse(args[0]));
            Console.WriteLine("Ellador device stand-in on 127.0.0.1 port {0}", port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
