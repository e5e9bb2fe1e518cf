/*
 * Runs the phone app end to end against the server program, which ServerFixture loads from the
 * IdeasServer assembly and runs on a background thread over a seeded temporary data folder. xUnit
 * builds that fixture once for all JobTests, so ideas uploaded by one test stay in its data for
 * later tests. Each test points the phone at the server and at fresh folders through environment
 * variables, drives screens through Driver by control names and button texts, then checks alerts,
 * labels and the files the server wrote.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using IdeasApp;
using Phone;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The server stand-in, started in this process on a free loopback port over a data folder made here.
public class ServerFixture
{
    /// <summary>
    /// Seeded as usuarios.txt with user:password lines, plus one folder per idea at Data/user/title
    /// holding .fecha, .estado, the idea's title.txt and its attachments.
    /// </summary>
    public string Data { get; } = Directory.CreateTempSubdirectory("ideas-data").FullName;
    public int Port { get; }

    public ServerFixture()
    {
        // Only ana and carla can log in; dario's ideas exist on disk but have no login line.
        File.WriteAllLines(Path.Combine(Data, "usuarios.txt"), new[] { "ana:secreta", "carla:huerta" });
        AddIdea("carla", "Huerto", "Pendiente", ("Huerto.txt", "Tomates en el techo"), ("foto.jpg", "jpg"), ("nota.wav", "wav"));
        AddIdea("carla", "Reciclaje", "Pendiente", ("Reciclaje.txt", "Separar la basura"));
        AddIdea("carla", "Idea de riego, por goteo", "Aprobada", ("Idea de riego, por goteo.txt", "Regar de noche"));
        // Five files in one idea: AssertNotOpened expects the app to refuse to open it.
        AddIdea("carla", "Todo junto", "Aprobada", ("Todo junto.txt", "Cinco archivos"), ("a.jpg", "jpg"), ("b.wav", "wav"), ("c.mp4", "mp4"), ("d.png", "png"));
        AddIdea("dario", "Parque", "Aprobada", ("Parque.txt", "Un parque nuevo"), ("paseo.mp4", "mp4"));
        AddIdea("dario", "Puente", "Pendiente", ("Puente.txt", "Un puente"));

        // Port 0 lets the OS choose a free port; the listener is stopped at once so the server can
        // bind that same port.
        var listener = new TcpListener(System.Net.IPAddress.Loopback, 0);
        listener.Start();
        Port = ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        // The server's Main takes string[]; it runs on a background thread so it neither blocks
        // this constructor nor keeps the test process alive.
        var server = Assembly.Load("IdeasServer").EntryPoint;
        string[] args = { "--IDEAS_PORT=" + Port, "--IDEAS_DATA=" + Data };
        new Thread(() => server.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
        // Polls up to 200 times at 50 ms, about 10 seconds, and returns at the first connection
        // the server accepts.
        for (int i = 0; i < 200; i++)
        {
            try { using (new TcpClient("127.0.0.1", Port)) return; }
            catch (SocketException) { Thread.Sleep(50); }
        }
        throw new TimeoutException("the server stand-in did not start");
    }

    void AddIdea(string user, string title, string state, params (string name, string text)[] files)
    {
        string folder = Directory.CreateDirectory(Path.Combine(Data, user, title)).FullName;
        // The fixed .fecha text is what AssertOpened expects to see in the date label.
        File.WriteAllText(Path.Combine(folder, ".fecha"), "2026-01-02 10:00");
        File.WriteAllText(Path.Combine(folder, ".estado"), state);
        foreach (var file in files)
            File.WriteAllText(Path.Combine(folder, file.name), file.text);
    }
}

public class JobTests : IClassFixture<ServerFixture>
{
    readonly ServerFixture server;
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own empty gallery and
    /// local folders.
    /// </summary>
    readonly string gallery = Directory.CreateTempSubdirectory("gallery").FullName;
    readonly string local = Directory.CreateTempSubdirectory("local").FullName;

    public JobTests(ServerFixture server)
    {
        this.server = server;
        // These variables are process-wide, so tests running at once would overwrite each other's
        // values; the assembly attribute above keeps tests sequential.
        Environment.SetEnvironmentVariable("PHONE_PROXY", "http://127.0.0.1:" + server.Port);
        Environment.SetEnvironmentVariable("PHONE_GALLERY", gallery);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", local);
    }

    static Driver LogIn(string user, string password, bool remember = false)
    {
        var phone = Driver.Start();
        phone.Write("username", user);
        phone.Write("password", password);
        // The next Driver.Start then fills in the saved user and password, as the first test
        // checks.
        if (remember)
            phone.Toggle("0");
        phone.Tap("Ingresar");
        return phone;
    }

    static string AlertOf(Driver phone)
    {
        // Single throws unless exactly one alert is open; answering it dismisses it so the next
        // step can go on.
        string message = phone.Alerts.Single().Message;
        phone.Answer(false);
        return message;
    }

    static string Text(Driver phone, string label) => phone.Find<Label>(label).Text;

    // The phone's requests go nowhere: the server can't be reached.
    static void Unreachable() => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:1");

    [Fact]
    public void LogInShowsTheMenuAndRemembersTheUser()
    {
        using (var phone = LogIn("ana", "secreta", remember: true))
            Assert.IsType<SelectMenu>(phone.CurrentPage);

        using (var again = Driver.Start())
        {
            Assert.Equal("ana", again.Find<Entry>("username").Text);
            Assert.Equal("secreta", again.Find<Entry>("password").Text);
        }
    }

    [Fact]
    public void LogInWithAWrongPasswordIsRefused()
    {
        using var phone = LogIn("ana", "mala");
        Assert.Equal("Usuario ó Contraseña Invalidos!", AlertOf(phone));
        Assert.IsType<MainPage>(phone.CurrentPage);
    }

    [Fact]
    public void LogInWithoutUserOrPasswordAsksForThem()
    {
        // An empty user and an empty password get the same message.
        foreach (var (user, password) in new[] { ("", "secreta"), ("ana", "") })
        {
            using var phone = LogIn(user, password);
            Assert.Equal("Por favor ingrese un Usuario y Contraseña", AlertOf(phone));
            Assert.IsType<MainPage>(phone.CurrentPage);
        }
    }

    [Fact]
    public void LogOutGoesBackToTheLogIn()
    {
        using var phone = LogIn("ana", "secreta");
        phone.Tap("Salir");
        Assert.Equal("Desea cerrar la sesión actual?", AlertOf(phone));
        Assert.IsType<MainPage>(phone.CurrentPage);
    }

    [Fact]
    public void NewIdeaUploadsItsTextAudioPhotoAndVideo()
    {
        string photo = Path.Combine(gallery, "playa.jpg");
        // 3000 bytes of (i*7) wrapped to a byte; the content only has to match byte for byte after
        // the upload.
        File.WriteAllBytes(photo, Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray());
        using var phone = LogIn("ana", "secreta");
        phone.Tap("NuevoBtn");
        phone.Write("TemaIdea", "Café en la oficina");
        phone.Write("EdiTexto", "Una cafetera para todos");
        phone.Tap("Audio");
        phone.Tap("Grabar");
        // The recorder stub writes 16-bit mono silence at 8000 Hz for the time recorded: 0.3 s
        // gives 2400 samples, 4800 data bytes after the 44-byte header.
        Thread.Sleep(300);
        phone.Tap("Parar");
        phone.Tap("Foto");
        phone.Tap("Elegir Foto");
        phone.Tap("Video");
        phone.Tap("Grabar Video");
        phone.Tap("Video");
        phone.Tap("Subir");

        Assert.Equal("La carga de Archivos fue Completada", AlertOf(phone));
        // After a successful upload the form is reset: the title is empty and the editor shows its
        // prompt text again.
        Assert.Equal("", phone.Find<Entry>("TemaIdea").Text);
        Assert.Equal("Digite su Idea...", phone.Find<Editor>("EdiTexto").Text);
        string idea = Path.Combine(server.Data, "ana", "Café en la oficina");
        Assert.Equal("Una cafetera para todos", File.ReadAllText(Path.Combine(idea, "Café en la oficina.txt")));
        // The recording is kept under XDG_DATA_HOME/App.AppName; a length over 44 means the WAV
        // has data past its header, and the server copy must match it exactly.
        byte[] wav = File.ReadAllBytes(Path.Combine(local, App.AppName, "IdeaAudio.wav"));
        Assert.True(wav.Length > 44);
        Assert.Equal(wav, File.ReadAllBytes(Path.Combine(idea, "IdeaAudio.wav")));
        Assert.Equal(File.ReadAllBytes(photo), File.ReadAllBytes(Path.Combine(idea, "playa.jpg")));
        Assert.Equal(File.ReadAllBytes(Path.Combine(gallery, "IdeasApp", "IdeaVideo.mp4")), File.ReadAllBytes(Path.Combine(idea, "IdeaVideo.mp4")));
    }

    [Fact]
    public void NewIdeaNeedsATitleANewTitleAndAText()
    {
        using var phone = LogIn("carla", "huerta");
        phone.Tap("NuevoBtn");
        // An empty title is refused before anything is sent.
        phone.Tap("Subir");
        Assert.Equal("La Idea necesita un título!", AlertOf(phone));
        phone.Write("TemaIdea", "Huerto");
        phone.Write("EdiTexto", "Otra vez");
        Unreachable();
        // With the server unreachable, the duplicate-title check cannot run, so the upload error
        // comes first.
        phone.Tap("Subir");
        Assert.EndsWith("El Archivo no puede ser subido, vuelva a intentar", AlertOf(phone));
        // Reconnects to the server so the title check can reach it; carla already has an idea
        // named Huerto.
        HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + server.Port);
        phone.Tap("Subir");
        Assert.StartsWith("El Título de la Idea ya existe", AlertOf(phone));
        phone.Write("TemaIdea", "Compost");
        phone.Write("EdiTexto", "");
        phone.Tap("Subir");
        Assert.Equal("La Idea necesita una descripción!", AlertOf(phone));
        // No folder was made for Compost, so the refused upload without a text wrote nothing on
        // the server.
        Assert.False(Directory.Exists(Path.Combine(server.Data, "carla", "Compost")));
    }

    // The opened idea's labels, then, behind "Adjuntos", the buttons of its attachments.
    static void AssertOpened(Driver phone, string title, string state, string text, params string[] attachments)
    {
        Assert.Equal(title, Text(phone, "IdeaTitulolb"));
        Assert.Equal("Estado de la Idea: " + state, Text(phone, "IdeaEstadolb"));
        Assert.Equal("Fecha de Creación: 2026-01-02 10:00", Text(phone, "IdeaFechalb"));
        Assert.Equal("Archivos Adjuntos: " + attachments.Length, Text(phone, "IdeaArchlb"));
        Assert.Equal(text, Text(phone, "Texto"));
        phone.Tap("Adjuntos");
        // Keeps the buttons that exist, in the order AudioBtn, FotoBtn, VideoBtn, so callers must
        // list attachments in that order; Huerto has foto.jpg and nota.wav, so its count label
        // reads 2 and its .txt is not counted.
        Assert.Equal(attachments, new[] { "AudioBtn", "FotoBtn", "VideoBtn" }.Where(b => phone.Find<Button>(b) != null));
    }

    // An idea of five files is not opened, nor one the server can't be asked for; the list is ready again.
    static void AssertNotOpened(Driver phone, int row)
    {
        // Picking the five-file row opens nothing and leaves the list enabled with the indicator
        // stopped.
        phone.Pick(row);
        AssertListReady(phone);
        Unreachable();
        phone.Pick(0);
        // The network error text reaches the alert; afterwards the list must again be enabled and
        // idle.
        Assert.StartsWith("Connection refused", AlertOf(phone));
        AssertListReady(phone);
    }

    static void AssertListReady(Driver phone)
    {
        Assert.True(phone.Find<ListView>("ListaIdeas").IsEnabled);
        Assert.False(phone.Find<ActivityIndicator>("ActInd").IsRunning);
    }

    [Fact]
    public void MyIdeasListsTheUsersIdeasAndOpensOne()
    {
        using var phone = LogIn("carla", "huerta");
        phone.Tap("MiIdeaBtn");
        Assert.Equal(new[] { "Huerto", "Idea de riego, por goteo", "Reciclaje", "Todo junto" }, Driver.Rows(phone.Find<ListView>("ListaIdeas")));
        phone.Pick(0);
        AssertOpened(phone, "Huerto", "Pendiente", "Tomates en el techo", "AudioBtn", "FotoBtn");
        phone.Tap("Lista");
        phone.Pick(1);
        AssertOpened(phone, "Idea de riego, por goteo", "Aprobada", "Regar de noche");
        phone.Tap("Lista");
        AssertNotOpened(phone, 3);
    }

    [Fact]
    public void ApprovedIdeasListsOnlyApprovedOnesAndOpensOne()
    {
        using var phone = LogIn("carla", "huerta");
        phone.Tap("AprovBtn");
        var rows = Driver.Rows(phone.Find<ListView>("ListaIdeas"));
        // Rows read "title   //   user" and mix users; the order is not asserted, so rows are
        // sorted before comparing and picked by IndexOf.
        Assert.Equal(new[] { "Idea de riego, por goteo   //   carla", "Parque   //   dario", "Todo junto   //   carla" }, rows.Order());
        phone.Pick(rows.IndexOf("Parque   //   dario"));
        // Parque holds only paseo.mp4, so only the video button appears.
        AssertOpened(phone, "Parque", "Aprobada", "Un parque nuevo", "VideoBtn");
        phone.Tap("Lista");
        phone.Pick(rows.IndexOf("Idea de riego, por goteo   //   carla"));
        AssertOpened(phone, "Idea de riego, por goteo", "Aprobada", "Regar de noche");
        phone.Tap("Lista");
        AssertNotOpened(phone, rows.IndexOf("Todo junto   //   carla"));
    }

    [Fact]
    public void BackGoesFromAnAttachmentToTheIdeaToTheListToTheMenuAndStaysThere()
    {
        using var phone = LogIn("carla", "huerta");
        phone.Tap("MiIdeaBtn");
        phone.Pick(0);
        phone.Tap("Adjuntos");
        // Opening an attachment replaces the idea view with the player, so the idea's title label
        // is gone.
        phone.Tap("AudioBtn");
        Assert.NotNull(phone.Find<Button>("Reproducir"));
        Assert.Null(phone.Find<Label>("IdeaTitulolb"));

        phone.Back();
        Assert.Equal("Huerto", Text(phone, "IdeaTitulolb"));
        Assert.Null(phone.Find<Button>("Reproducir"));
        Assert.Null(phone.Find<ListView>("ListaIdeas"));

        phone.Back();
        Assert.NotNull(phone.Find<ListView>("ListaIdeas"));
        Assert.Null(phone.Find<Label>("IdeaTitulolb"));
        Assert.IsType<IdeasApp.Opciones.MisIdeas>(phone.CurrentPage);

        phone.Back();
        Assert.IsType<SelectMenu>(phone.CurrentPage);
        // Back on the menu does nothing: the menu stays the current page and its buttons stay in
        // place.
        phone.Back();
        Assert.IsType<SelectMenu>(phone.CurrentPage);
        Assert.NotNull(phone.Find<Button>("MiIdeaBtn"));
    }
}
