// Stand-in of the web services that the API library calls: the program that serves them here.
namespace LanleTro.WebServices
{
    using System;

    internal static class Program
    {
        /// <summary>
        /// Serves until standard input ends or a line is entered. Argument: the address, by default
        /// http://127.0.0.1:5080/
        /// </summary>
        private static void Main(string[] args)
        {
            using (var services = new WebServicesStandIn(args.Length > 0 ? args[0] : "http://127.0.0.1:5080/"))
            {
                Console.WriteLine($"Web services stand-in at {services.Prefix}");
                Console.ReadLine();
            }
        }
    }
}
