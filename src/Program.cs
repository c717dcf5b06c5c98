/*
 * Self-hosts the Web API with OWIN at the URL in the first argument, or localhost port 9000, and
 * sleeps forever to keep it running.
 */
using Microsoft.Owin.Hosting;
using Owin;
using System;
using System.Threading;
using System.Web.Http;

namespace PELSALIA.ImageVault
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            var config = new HttpConfiguration();
            // Only attribute routes are registered, so a controller action needs a route attribute
            // to be reachable.
            config.MapHttpAttributeRoutes();
            app.UseWebApi(config);
        }
    }

    public static class Program
    {
        static void Main(string[] args)
        {
            var url = args.Length > 0 ? args[0] : "http://localhost:9000/";
            using (WebApp.Start<Startup>(url))
            {
                Console.WriteLine("Listening on " + url);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
