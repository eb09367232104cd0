// Stand-in for the SelfQR/TorroDor web server that the setup talks to; the real server is not part of this code.
// It serves only the two endpoints the setup calls, on http://127.0.0.1:{port}:
//   POST /api.php?endpoint=setup_kayit_olustur          registers an account (kept in memory while it runs)
//   GET  /admin.php?endpoint=ui_label_bootstrap&areas=setup   the setup's labels, from labels.json
using System.Net;
using System.Text;
using System.Text.Json;

var port = args.Length > 0 ? int.Parse(args[0]) : 8090;
var translations = JsonSerializer.Deserialize<Dictionary<string, Dictionary<string, string>>>(
    File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "labels.json")))!;
var accounts = new List<Dictionary<string, string>>();
string[] requiredFields = ["Alan_Adi", "Restoran_Adi", "Eposta", "Kullanici_Adi", "Parola", "Doviz", "Varsayilan_Dil"];

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"SelfQR stand-in listening on http://127.0.0.1:{port}");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    var endpoint = request.QueryString["endpoint"];
    var (status, body) = (request.HttpMethod, request.Url!.AbsolutePath, endpoint) switch
    {
        ("POST", "/api.php", "setup_kayit_olustur") => Register(new StreamReader(request.InputStream).ReadToEnd()),
        ("GET", "/admin.php", "ui_label_bootstrap") => (200, (object)new { success = true, data = new { labellar = Labels() } }),
        _ => (404, Error($"Bilinmeyen endpoint: {request.HttpMethod} {request.Url.AbsolutePath}?endpoint={endpoint}")),
    };
    Console.WriteLine($"{request.HttpMethod} {request.Url.PathAndQuery} -> {status}");

    var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body));
    context.Response.StatusCode = status;
    context.Response.ContentType = "application/json; charset=utf-8";
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}

(int, object) Register(string json)
{
    Dictionary<string, string>? account;
    try
    {
        account = JsonSerializer.Deserialize<Dictionary<string, string>>(json);
    }
    catch (JsonException)
    {
        return (400, Error("Gecersiz JSON govdesi."));
    }

    var missing = requiredFields.FirstOrDefault(field => account is null || !account.TryGetValue(field, out var value) || string.IsNullOrWhiteSpace(value));
    if (missing is not null)
    {
        return (400, Error($"Eksik alan: {missing}"));
    }

    foreach (var (field, name) in new[] { ("Alan_Adi", "Alan adi"), ("Kullanici_Adi", "Kullanici adi") })
    {
        if (accounts.Any(existing => string.Equals(existing[field], account![field], StringComparison.OrdinalIgnoreCase)))
        {
            return (409, Error($"{name} zaten kullaniliyor: {account![field]}"));
        }
    }

    accounts.Add(account!);
    return (200, new
    {
        success = true,
        data = new
        {
            message = $"{account!["Restoran_Adi"]} kaydi olusturuldu.",
            kullanici_adi = account["Kullanici_Adi"],
            parola = account["Parola"],
        },
    });
}

IEnumerable<object> Labels() => translations
    .SelectMany(language => language.Value.Select(label => (Key: label.Key, Code: language.Key, Text: label.Value)))
    .GroupBy(label => label.Key)
    .Select(group => new
    {
        label_key = group.Key,
        ceviriler = group.Select(label => new { dil_kodu = label.Code, metin = label.Text }),
    });

object Error(string message) => new { success = false, error = message };
