// STAND-IN LICENCE SERVER — not the real one. It listens on 127.0.0.1, reads each request that
// LormeZo.Core.Licensing.License sends (POST /trial, /activate, /refresh, /release, /checkout with
// a JSON body) and refuses every one of them. It never issues a token.
// Start: dotnet run --project stubs/license-server -- PORT   (then set "LicenseServer": "http://127.0.0.1:PORT" in settings.json)
using System.Net;
using System.Text;
using System.Text.Json;

int port = args.Length > 0 ? int.Parse(args[0]) : 8765;
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"licence stand-in listening on http://127.0.0.1:{port}/ — every request is refused");

while (true)
{
    var ctx = listener.GetContext();
    string body;
    using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
    var fields = new Dictionary<string, string>();
    try { fields = JsonSerializer.Deserialize<Dictionary<string, string>>(body) ?? fields; } catch (JsonException) { }
    string action = ctx.Request.Url!.AbsolutePath.Trim('/');

    // Each refusal is one that License turns into a message of its own.
    bool wellFormed = fields.TryGetValue("key", out var key) && key.Length == 24 && key.StartsWith("CSP-");
    (int status, string error) = action switch
    {
        "trial" => (403, "trial_used"),
        "activate" => wellFormed ? (404, "not_found") : (400, "bad_format"),
        "refresh" => (403, "refused"),
        "release" => (404, "not_found"),
        "checkout" => (402, "not_paid"),
        _ => (404, "unknown_action")
    };
    Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.HttpMethod} /{action} machine={fields.GetValueOrDefault("machine")} -> {status} {error}");

    var answer = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(new { error }));
    ctx.Response.StatusCode = status;
    ctx.Response.ContentType = "application/json";
    ctx.Response.OutputStream.Write(answer);
    ctx.Response.Close();
}
