using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// One collection on one xunit thread: Mono posts every WinForms continuation to the thread that made the first form.
[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly, MaxParallelThreads = 1)]

namespace SetupBootstrapper.Tests;

// Drives a SetupForm as a user would: finds controls by their visible text, clicks, and closes message boxes.
internal sealed class FormDriver : IDisposable
{
    public FormDriver(bool isInstalled = false, bool isClientOnlyInstalled = false, string? host = null)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        Form = new SetupForm(isInstalled, isClientOnlyInstalled, host);
        Form.Show();
        Application.DoEvents();
    }

    public SetupForm Form { get; }
    public string? Caption { get; private set; }

    public IEnumerable<Control> All(Control? root = null) =>
        (root ?? Form).Controls.Cast<Control>().SelectMany(control => new[] { control }.Concat(All(control)));

    public T Find<T>(string text, Control? root = null) where T : Control => All(root).OfType<T>().First(control => control.Text == text);

    public TabControl Tabs => All().OfType<TabControl>().Single();

    // Text boxes stand 3 px above their label, in the same tab.
    public TextBox Field(string label, Control? root = null)
    {
        var found = Find<Label>(label, root);
        return found.Parent.Controls.OfType<TextBox>().Single(box => box.Top == found.Top - 3);
    }

    // Clicks the button and waits until a message box shows (its text is returned, after closing it) or until done().
    public string? Click(string button, Func<bool>? done = null)
    {
        string? message = null;
        using var timer = new System.Windows.Forms.Timer { Interval = 50 };
        timer.Tick += (_, _) =>
        {
            var box = Application.OpenForms.Cast<Form>().ToList().FirstOrDefault(form => form.GetType().Name == "MessageBoxForm");
            if (box is not null && message is null)
            {
                Caption = box.Text;
                message = (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(box);
                box.Close();
            }
        };
        timer.Start();
        Find<Button>(button).PerformClick();
        WaitUntil(() => message is not null || done?.Invoke() == true);
        return message;
    }

    public static void WaitUntil(Func<bool> done)
    {
        var deadline = DateTime.UtcNow.AddSeconds(15);
        while (!done() && DateTime.UtcNow < deadline)
        {
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }

    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => Form.Dispose();
}
