using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Every WinForms test shares the one UI thread below, so test classes must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WinForms.Tests;

/// <summary>
/// One STA thread running a WinForms message loop for the whole test run. Forms are made and
/// handlers called on it through Run; async handlers finish in its loop, so tests poll with
/// WaitUntil. An exception the loop catches (e.g. from an async void handler) fails the wait.
/// </summary>
public static class UiThread
{
    private static readonly Control marshal;
    private static Exception loopError;

    static UiThread()
    {
        var ready = new ManualResetEventSlim();
        Control control = null;
        var thread = new Thread(() =>
        {
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            Application.ThreadException += (s, e) => loopError = e.Exception;
            control = new Control();
            _ = control.Handle;
            ready.Set();
            Application.Run();
        }) { IsBackground = true };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        marshal = control;
    }

    public static void Run(Action action) => Run<object>(() => { action(); return null; });

    public static T Run<T>(Func<T> func)
    {
        Exception error = null;
        T result = default;
        marshal.Invoke(new Action(() => { try { result = func(); } catch (Exception e) { error = e; } }));
        if (error != null) throw new InvalidOperationException("On the UI thread: " + error.Message, error);
        return result;
    }

    /// <summary>Polls condition on the UI thread until it holds, letting the loop run in between.</summary>
    public static void WaitUntil(Func<bool> condition, int seconds = 20)
    {
        DateTime end = DateTime.UtcNow.AddSeconds(seconds);
        while (!Run(condition))
        {
            Exception error = Interlocked.Exchange(ref loopError, null);
            if (error != null) throw new InvalidOperationException("UI loop: " + error.Message, error);
            if (DateTime.UtcNow > end) throw new TimeoutException("UI condition not met in " + seconds + " s; open forms: " +
                string.Join(" | ", Run(() => Application.OpenForms.Cast<Form>().Where(f => f.Visible).Select(f => f.Text).ToArray())));
            Thread.Sleep(20);
        }
    }
}
