using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Threading;
using MacLauncher;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(RenbeDor.Tests.Launcher))]
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RenbeDor.Tests
{
    // Runs the launcher's own App and MainWindow on the headless platform, in a home folder of its own,
    // against the stand-ins that stubs/run starts.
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

        public static string GamePath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "pelmevia");

        // Logs in and waits until a download of the game files that the log-in started has ended.
        public static MainWindow LogIn(string email, string password, bool remember = false, params string[] args)
        {
            var window = Start(args);
            window.Usernamelogininfo.Text = email;
            window.Passwordlogininfo.Text = password;
            window.RememberCheck.IsChecked = remember;
            Click(window.Loginbutton);
            for (int i = 0; i < 200 && window.Downloadbar.IsVisible; i++)
            {
                Thread.Sleep(50);
                Dispatcher.UIThread.RunJobs();
            }
            return window;
        }

        public static void CreateMeeting(MainWindow window, string title)
        {
            Click(window.WaitingPageCreateButton);
            window.Newmeetinginfo.Text = title;
            Click(window.Newmeetingbutton);
        }

        // The link of a new meeting that the premium seed user creates in a window of its own.
        public static async Task<string> MeetingLink(string title)
        {
            var window = LogIn("ece@premium.example", "premiumpass1");
            CreateMeeting(window, title);
            return await CopiedLink(window);
        }

        public static void OpenJoinPage(MainWindow window, string link)
        {
            Click(window.WaitingPageJoinButton);
            window.Joinmeetinginfo.Text = link;
        }

        public static async Task<string> CopiedLink(MainWindow window)
        {
            Click(window.CopyLinkbutton);
            return await window.Clipboard.TryGetTextAsync();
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

        [DllImport("libc")] static extern int dup(int fd);
        [DllImport("libc")] static extern int dup2(int fd, int fd2);
        [DllImport("libc")] static extern int close(int fd);

        // What the programs started by the action print on the standard output they inherit, once it holds
        // the text or the seconds have passed.
        public static string Printed(Action action, string text, int seconds = 10)
        {
            string file = Path.GetTempFileName();
            int stdout = dup(1);
            using (var output = File.OpenWrite(file))
            {
                dup2((int)output.SafeFileHandle.DangerousGetHandle(), 1);
                try
                {
                    action();
                }
                finally
                {
                    dup2(stdout, 1);
                    close(stdout);
                }
            }
            DateTime until = DateTime.Now.AddSeconds(seconds);
            string printed = File.ReadAllText(file);
            while (!printed.Contains(text) && DateTime.Now < until)
            {
                Thread.Sleep(100);
                printed = File.ReadAllText(file);
            }
            return printed;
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
