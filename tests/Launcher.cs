using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MacLauncher;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(RenbeDor.Tests.Launcher))]

namespace RenbeDor.Tests
{
    // Runs the launcher's own App and MainWindow on the headless platform, in a home folder of its own.
    public static class Launcher
    {
        static readonly List<Window> opened = new List<Window>();

        static Launcher()
        {
            string home = Directory.CreateTempSubdirectory("launcher-home").FullName;
            Directory.CreateDirectory(Path.Combine(home, ".config"));
            Environment.SetEnvironmentVariable("HOME", home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", null);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", null);
            Window.WindowOpenedEvent.AddClassHandler<Window>((window, e) => opened.Add(window));
        }

        public static AppBuilder BuildAvaloniaApp() => AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

        // Opens the window as the program does when started with these arguments after its own path.
        public static MainWindow Start(params string[] args)
        {
            typeof(Environment).GetField("s_commandLineArgs", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, args.Prepend(typeof(MainWindow).Assembly.Location).ToArray());
            opened.Clear();
            var window = new MainWindow();
            window.Show();
            return window;
        }

        public static void Click(Button button)
        {
            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Dispatcher.UIThread.RunJobs();
        }

        public static void Enter(TextBox box)
        {
            box.Focus();
            TopLevel.GetTopLevel(box).KeyPress(Key.Enter, RawInputModifiers.None, PhysicalKey.Enter, null);
            Dispatcher.UIThread.RunJobs();
        }

        // The messages shown in message boxes since the window was started, oldest first.
        public static string[] Messages()
        {
            Dispatcher.UIThread.RunJobs();
            return opened.Where(w => w is not MainWindow)
                .Select(w => (string)w.DataContext.GetType().GetProperty("ContentMessage").GetValue(w.DataContext))
                .ToArray();
        }
    }
}
