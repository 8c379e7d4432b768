/*
 * Do runs code on the form's thread and waits for it. Click starts a button click without waiting,
 * so WaitForDialog can find a modal box and the test can answer it; Finish then collects the
 * click. Field reads a private form field by reflection.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using soundboard;

// Starts the program through its entry point on a UI thread of its own, finds its window and answers its boxes and dialogs.
sealed class SoundboardApp : IDisposable
{
    private readonly Thread _thread;
    public Form1 Form { get; }

    public SoundboardApp()
    {
        // Main runs here, so Application.Run makes this thread the UI thread; the STA apartment
        // must be set before Start.
        _thread = new Thread(() => typeof(Form1).Assembly.EntryPoint.Invoke(null, null));
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
        Form = (Form1)WaitFor(f => f is Form1 && f.Visible);
    }

    public T Do<T>(Func<T> action) => (T)Form.Invoke(action);
    public void Do(Action action) => Form.Invoke(action);
    public IAsyncResult Click(Button button) => Form.BeginInvoke(new Action(button.PerformClick));
    /// <summary>
    /// EndInvoke waits for the click to return and rethrows any exception it raised.
    /// </summary>
    public void Finish(IAsyncResult click) => Form.EndInvoke(click);
    public string Field(string name) => Do(() => (string)typeof(Form1).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form));

    public Form WaitFor(Func<Form, bool> match)
    {
        var watch = Stopwatch.StartNew();
        while (watch.Elapsed < TimeSpan.FromSeconds(20))
        {
            // ToArray takes a snapshot, because the UI thread can open or close forms in the
            // meantime.
            var found = Application.OpenForms.Cast<Form>().ToArray().FirstOrDefault(match);
            if (found != null) return found;
            Thread.Sleep(50);
        }
        throw new TimeoutException("No such window appeared.");
    }

    public Form WaitForDialog() => WaitFor(f => f != Form && f.Visible);

    public static string MessageText(Form box) =>
        (string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box);

    // Types into the focused window of the X display, as a user would.
    public static void Keys(params string[] args)
    {
        using (var xdotool = Process.Start(new ProcessStartInfo("xdotool", string.Join(" ", args)) { UseShellExecute = false }))
            xdotool.WaitForExit();
    }

    public void Dispose()
    {
        Form.BeginInvoke(new Action(Form.Close));
        // Closing the main form ends Application.Run, and Join waits up to 10 s for the thread to
        // finish.
        _thread.Join(10000);
    }
}
