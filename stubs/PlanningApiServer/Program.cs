// Start of the Planning web API stand-in (stubs/PlanningApiServer): serves planning-data.xml on localhost until Enter.
namespace PlanningApiServer
{
    using System;
    using System.Globalization;
    using System.IO;

    public static class Program
    {
        /// <summary>Arguments: [port] [data file]; the defaults are 8610 and planning-data.xml beside the program.</summary>
        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 8610;
            var dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "planning-data.xml");
            using (var server = new PlanningApiServer(dataFile, port))
            {
                server.Start();
                Console.WriteLine("Planning API stand-in listening on " + server.BaseUri + " (API: " + new Uri(server.BaseUri, "api") + ", sign-in page: " + new Uri(server.BaseUri, "app") + "). Press Enter to stop.");
                Console.ReadLine();
            }
        }
    }
}
