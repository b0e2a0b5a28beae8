// Stand-in for the services the player calls: the IPTV portal, the update service and the
// subtitle service, on one loopback address. The portal knows no account: every MAC answers
// auth 0 unless a test registered it through StubServer.Register.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8787/";
using var listener = StubServer.Start(prefix);
Console.WriteLine("Stand-in services listening on " + prefix + "; Enter stops.");
Console.ReadLine();

public static class StubServer
{
    private static readonly ConcurrentDictionary<string, string> Accounts = new ConcurrentDictionary<string, string>();
    private static readonly string Folder = AppContext.BaseDirectory;
    private static readonly JsonNode Data = JsonNode.Parse(File.ReadAllText(Path.Combine(Folder, "data.json")));

    /// <summary>Makes the portal know the MAC, with its billing link.</summary>
    public static void Register(string mac, string billingLink) => Accounts[mac] = billingLink;

    /// <summary>Serves on the prefix (such as http://127.0.0.1:8787/) until the listener is closed.</summary>
    public static HttpListener Start(string prefix)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        listener.BeginGetContext(OnRequest, listener);
        return listener;
    }

    private static void OnRequest(IAsyncResult result)
    {
        var listener = (HttpListener)result.AsyncState;
        HttpListenerContext context;
        try
        {
            context = listener.EndGetContext(result);
            listener.BeginGetContext(OnRequest, listener);
        }
        catch (Exception)
        {
            return;
        }

        var query = context.Request.QueryString;
        var answer = Answer(context.Request.Url.AbsolutePath, query["mac"], query["type"], query["q"], query["id"]);
        context.Response.StatusCode = answer == null ? 404 : 200;
        var bytes = Encoding.UTF8.GetBytes(answer ?? "not found");
        context.Response.OutputStream.Write(bytes);
        context.Response.Close();
    }

    private static string Answer(string path, string mac, string type, string words, string id)
    {
        switch (path)
        {
            case "/portal/account":
                return Accounts.TryGetValue(mac ?? string.Empty, out var billing)
                    ? JsonSerializer.Serialize(new { UserInfo = new { auth = 1, mac, status = "Active", exp_date = "2027-12-31" }, BillingLink = billing })
                    : JsonSerializer.Serialize(new { UserInfo = new { auth = 0, mac } });
            case "/portal/genres":
                return Data[type ?? "live"]?.ToJsonString();
            case "/update/version":
                return Data["update"]?.ToJsonString();
            case "/subs/search":
                // A subtitle is found when its title holds every word of the search.
                var terms = (words ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
                var found = Directory.GetFiles(Path.Combine(Folder, "subs"), "*.srt")
                    .Select(Path.GetFileNameWithoutExtension)
                    .Where(title => terms.All(term => title.Contains(term, StringComparison.OrdinalIgnoreCase)))
                    .Select(title => new { id = title, title });
                return JsonSerializer.Serialize(found);
            case "/subs/download":
                var file = Path.Combine(Folder, "subs", Path.GetFileName(id ?? string.Empty) + ".srt");
                return File.Exists(file) ? File.ReadAllText(file) : null;
            default:
                return null;
        }
    }
}
