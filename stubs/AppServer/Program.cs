// Stand-in for the application server: starts AppServerHost on the port given first, with the users given as user=password.
using System;
using System.Linq;
using System.Threading;

namespace AppServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var users = args.Skip(1).Select(a => a.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
            int port = new AppServerHost(users).Start(int.Parse(args[0]));
            Console.WriteLine("Application server stand-in listening on 127.0.0.1:" + port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
