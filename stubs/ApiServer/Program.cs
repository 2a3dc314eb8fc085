// Stand-in for the backend API (console entry): serves the routes of stubs/ApiServer/data on 127.0.0.1.
using System;

namespace ApiServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0]) : 8765;
            using (var server = new ApiServer(port))
            {
                server.Start();
                Console.WriteLine("API stand-in listening on " + server.Url + " (data in " + server.WorkFolder + "); end of input stops it.");
                while (Console.ReadLine() != null)
                {
                }
            }
        }
    }
}
