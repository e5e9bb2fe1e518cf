// The app's start here: the phone stand-in runs the real App and shows its pages on a text screen.
// Commands, one a line: write NAME TEXT, tap X, toggle NAME, pick N, back, accept, cancel, quit.
using Phone;
using Rox;
using Xamarin.Forms;

using var phone = Driver.Start();
phone.AlertRaised += alert => Console.WriteLine($"ALERT {alert.Title}: {alert.Message}" +
    (alert.Accept != null ? $"  [accept: {alert.Accept}]" : "") + $"  [cancel: {alert.Cancel}]");
Print(phone);

string line;
while ((line = Console.ReadLine()) != null)
{
    var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    if (words.Length == 0)
        continue;
    string command = words[0], argument = words.Length > 1 ? words[1] : null;
    Console.WriteLine("> " + line.Trim());
    bool done;
    switch (command)
    {
        case "quit":
            return;
        case "write":
            done = argument != null && phone.Write(argument, words.Length > 2 ? words[2] : "");
            break;
        case "tap":
            done = argument != null && phone.Tap(line.Trim().Substring(4).Trim());
            break;
        case "toggle":
            done = argument != null && phone.Toggle(argument);
            break;
        case "pick":
            done = int.TryParse(argument, out int row) && phone.Pick(row);
            break;
        case "back":
            done = true;
            if (!phone.Back())
                Console.WriteLine("(the app would close here)");
            break;
        case "accept":
        case "cancel":
            done = phone.Answer(command == "accept");
            break;
        default:
            Console.WriteLine($"unknown command: {command}");
            continue;
    }
    if (!done)
        Console.WriteLine($"nothing to {command} here: {line.Trim().Substring(command.Length).Trim()}");
    Print(phone);
}

static void Print(Driver phone)
{
    var page = phone.CurrentPage;
    Console.WriteLine($"== {page.GetType().Name}" + string.Concat(page.ToolbarItems.Select(t => $"  [toolbar: {t.Text}]")));
    foreach (var view in phone.VisibleViews().OfType<View>().Where(v => !(v is Layout)))
    {
        string name = phone.NameOf(view);
        Console.WriteLine($"  {view.GetType().Name}{(name != null ? " " + name : "")}: {Value(view)}");
        if (view is ListView list)
        {
            var rows = Driver.Rows(list);
            for (int i = 0; i < rows.Count; i++)
                Console.WriteLine($"    {i}: {rows[i]}");
        }
    }
}

static string Value(View view)
{
    return view switch
    {
        InputView input => "\"" + input.Text + "\"",
        Label label => label.Text,
        Button button => button.Text + (button.IsEnabled ? "" : " (disabled)"),
        Switch toggle => toggle.IsToggled ? "on" : "off",
        Image image => image.Source switch
        {
            FileImageSource file => file.File,
            null => "",
            _ => "(picture)",
        },
        VideoView video => video.Source,
        ProgressBar progress => progress.Progress.ToString("0.00"),
        ActivityIndicator indicator => indicator.IsRunning ? "running" : "stopped",
        ListView list => Driver.Rows(list).Count + " rows",
        _ => "",
    };
}
