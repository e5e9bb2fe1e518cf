// Stand-in for the HelloApp REST service that the app calls (http://<host>:4567/HelloApp/api/...),
// which can't be had here: a small working replacement that keeps its data in a folder.
// Settings (command line --NAME=value, or environment): IDEAS_PORT (4567), IDEAS_DATA (./ideas-data),
// IDEAS_KEY (the login key string of MainPage).
// Data: usuarios.txt (one usuario:clave a line); one folder <usuario>/<titulo>/ per idea, holding its
// files, and its date and state in .fecha and .estado (Pendiente, or Aprobada when approved by hand).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
string port = builder.Configuration["IDEAS_PORT"] ?? "4567";
string data = Directory.CreateDirectory(builder.Configuration["IDEAS_DATA"] ?? "ideas-data").FullName;
string key = builder.Configuration["IDEAS_KEY"] ?? "ENCRYPTION_KEY_PLACEHOLDER";
builder.WebHost.UseUrls("http://127.0.0.1:" + port);
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();
var json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

string IdeaFolder(string usuario, string titulo) => Path.Combine(data, usuario, titulo);
string State(string folder) => File.ReadAllText(Path.Combine(folder, ".estado")).Trim();
IResult Json(object value) => Results.Text(JsonSerializer.Serialize(value, json), "application/json");

var api = app.MapGroup("/HelloApp/api");

api.MapGet("/login/{valor}/{sal}", (string valor, string sal) =>
{
    string credentials;
    try
    {
        using var aes = Aes.Create();
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(key, Convert.FromBase64String(sal), 1000, HashAlgorithmName.SHA1, 32);
        credentials = Encoding.UTF8.GetString(aes.DecryptCbc(Convert.FromBase64String(valor), new byte[16], PaddingMode.PKCS7));
    }
    catch (Exception e) when (e is FormatException || e is CryptographicException)
    {
        return "false";
    }
    int plus = credentials.IndexOf('+');
    if (plus < 0)
        return "false";
    string wanted = credentials[..plus] + ":" + credentials[(plus + 1)..];
    string users = Path.Combine(data, "usuarios.txt");
    bool known = File.Exists(users) && File.ReadLines(users).Any(line => line.TrimEnd('\r') == wanted);
    return known ? "true" : "false";
});

api.MapGet("/title/{usuario}/{titulo}", (string usuario, string titulo) =>
    Directory.Exists(IdeaFolder(usuario, titulo)) ? "false" : "true");

api.MapPost("/Upload/{usuario}/{titulo}", async (string usuario, string titulo, HttpRequest request) =>
{
    var form = await request.ReadFormAsync();
    var file = form.Files["file"];
    if (file == null)
        return Results.BadRequest("no file part");
    string folder = IdeaFolder(usuario, titulo);
    if (!Directory.Exists(folder))
    {
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, ".fecha"), DateTime.Now.ToString("yyyy-MM-dd HH:mm"));
        File.WriteAllText(Path.Combine(folder, ".estado"), "Pendiente");
    }
    var body = new MemoryStream();
    await file.CopyToAsync(body);
    byte[] bytes = body.ToArray();
    if (bytes.Length > 1 && bytes[0] == 0x1f && bytes[1] == 0x8b)
    {
        var plain = new MemoryStream();
        using (var gzip = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress))
            gzip.CopyTo(plain);
        bytes = plain.ToArray();
    }
    string name = Path.GetFileName(file.FileName.Trim('"'));
    await File.WriteAllBytesAsync(Path.Combine(folder, name), bytes);
    return Results.Ok();
});

api.MapGet("/misideas/{usuario}", (string usuario) =>
{
    string folder = Path.Combine(data, usuario);
    var titles = Directory.Exists(folder) ? Directory.GetDirectories(folder).Select(Path.GetFileName).Order().ToArray() : new string[0];
    return Json(titles);
});

api.MapGet("/misideasdetalle/{usuario}/{titulo}", (string usuario, string titulo) =>
{
    string folder = IdeaFolder(usuario, titulo);
    if (!Directory.Exists(folder))
        return Results.NotFound();
    return Json(new[] { File.ReadAllText(Path.Combine(folder, ".fecha")).Trim(), State(folder) });
});

api.MapGet("/misideafiles/{usuario}/{titulo}", (string usuario, string titulo) =>
{
    string folder = IdeaFolder(usuario, titulo);
    if (!Directory.Exists(folder))
        return Results.NotFound();
    return Json(Directory.GetFiles(folder).Select(Path.GetFileName).Where(name => !name.StartsWith('.')).Order().ToArray());
});

api.MapGet("/ideasaprobadas", () =>
{
    var approved = Directory.GetDirectories(data).SelectMany(Directory.GetDirectories)
        .Where(folder => State(folder) == "Aprobada")
        .Select(folder => new[] { Path.GetFileName(folder), Path.GetFileName(Path.GetDirectoryName(folder)) })
        .ToArray();
    return Json(approved);
});

api.MapGet("/download/{usuario}/{titulo}/{archivo}", (string usuario, string titulo, string archivo) =>
{
    string path = Path.Combine(IdeaFolder(usuario, titulo), archivo);
    return File.Exists(path) && !archivo.StartsWith('.') ? Results.File(path) : Results.NotFound();
});

app.Run();
