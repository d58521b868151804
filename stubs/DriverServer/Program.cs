// The replacement for the app's back-end server (stubs/DriverServer; the real one can't be had).
// Usage: DriverServer <port> <seed.json> [state-file]. Binds to 127.0.0.1 only. With a state file it
// keeps what it holds across a restart: written when it stops (Ctrl+C), read over the seed at start.
//   /mobile                      SignalR hub (MobileHub), the app's server address is http://127.0.0.1:<port>/mobile
//   POST /shipments?user=NAME    body: one shipment in the seed's format; added for that user, who is told to sync
//   POST /shipments/ID/assign?user=NAME  the shipment goes to that user; its former holder's devices see it revoked
//   POST /shipments/ID/changes   body: one shipment change in the seed's format; the office's change, its holder is told to sync
//   POST /messages?user=NAME     body: {"Text": "...", "From": "..."}; a dispatch chat message for that user
//   GET  /dump                   everything the server holds, as JSON
using System;
using System.Linq;
using System.Net;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace DriverServer
{
    public static class ServerHost
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int port))
            {
                System.Console.Error.WriteLine("usage: DriverServer <port> <seed.json> [state-file]");
                return 1;
            }
            Build(port, args[1], args.Length > 2 ? args[2] : null).Run();
            return 0;
        }

        public static WebApplication Build(int port, string seedPath, string statePath = null)
        {
            var store = new Store(seedPath);
            if (statePath != null && System.IO.File.Exists(statePath))
                store.Load(statePath);
            // No configuration files to watch: each start (tests start several) takes no file watcher.
            var builder = WebApplication.CreateBuilder(new[] { "--hostBuilder:reloadConfigOnChange=false" });
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Services.AddSingleton(store);
            // A stop (Ctrl+C) waits this long for the devices' open connections, not the default 30 s.
            builder.Services.Configure<HostOptions>(o => o.ShutdownTimeout = TimeSpan.FromSeconds(2));
            builder.Services.AddSignalR(o => o.MaximumReceiveMessageSize = null)
                .AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new JsonStringEnumConverter()));
            var app = builder.Build();
            if (statePath != null)
                app.Lifetime.ApplicationStopped.Register(() => store.Save(statePath));

            var hub = app.Services.GetRequiredService<IHubContext<MobileHub>>();
            store.Push = ids => hub.Clients.Clients(ids).SendAsync("ServerNotificationPush");

            app.MapHub<MobileHub>("/mobile");
            app.MapPost("/shipments", async (HttpRequest req, string user) =>
            {
                using var doc = await JsonDocument.ParseAsync(req.Body);
                var shi = store.AddShipment(user, doc.RootElement);
                return shi == null ? Results.NotFound() : Results.Ok(new { shi.SHI_Id, shi.SHI_DEL_Id });
            });
            // Dispatch gives a shipment to another user: the devices of the one who had it see it revoked.
            app.MapPost("/shipments/{id}/assign", (int id, string user) =>
            {
                var res = store.Data.Resources.FirstOrDefault(r => string.Equals(r.RES_Username, user, StringComparison.OrdinalIgnoreCase));
                var vhc = res == null ? store.Data.Vehicles.FirstOrDefault(v => string.Equals(v.VHC_Username, user, StringComparison.OrdinalIgnoreCase)) : null;
                bool done = (res != null || vhc != null) && store.AssignShipmentToAnotherResource(store.Office.OFF_Id, id, vhc?.OFF_Id ?? 0, vhc?.VHC_Id ?? 0, res?.OFF_Id ?? 0, res?.RES_Id ?? 0);
                return done ? Results.Ok() : Results.NotFound();
            });
            app.MapPost("/shipments/{id}/changes", async (HttpRequest req, int id) =>
            {
                using var doc = await JsonDocument.ParseAsync(req.Body);
                var shc = store.AddShipmentChange(id, doc.RootElement);
                return shc == null ? Results.NotFound() : Results.Ok(new { shc.SCH_Id });
            });
            app.MapPost("/messages", async (HttpRequest req, string user) =>
            {
                using var doc = await JsonDocument.ParseAsync(req.Body);
                var text = doc.RootElement.GetProperty("Text").GetString();
                var from = doc.RootElement.TryGetProperty("From", out var f) ? f.GetString() : null;
                var ftm = store.AddMessage(user, text, from);
                return ftm == null ? Results.NotFound() : Results.Ok(new { ftm.FTM_Id });
            });
            app.MapGet("/dump", () => Results.Json(store.Dump(), new JsonSerializerOptions { WriteIndented = true }));
            return app;
        }
    }
}
