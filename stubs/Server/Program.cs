// Stand-in for the catering company's web service and its sign-in (verification) service, which
// cannot be had here. Serves on http://127.0.0.1:5080 unless --urls says otherwise.
using System;
using System.IO;
using System.Linq;

namespace StandInServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var app = ServerApp.Create(args, Path.Combine(AppContext.BaseDirectory, "data.json"));
            if (!args.Any(a => a.StartsWith("--urls")))
                app.Urls.Add("http://127.0.0.1:5080");
            app.Run();
        }
    }
}
