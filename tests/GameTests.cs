using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;
using static RenbeDor.Tests.Launcher;

namespace RenbeDor.Tests
{
    public class GameTests
    {
        static string versionFile => Path.Combine(GamePath, "Version.txt");
        static string game => Path.Combine(GamePath, "Pelmevia.app", "Contents", "MacOS", "Pelmevia");

        static Task<string> ServerVersion() => new HttpClient().GetStringAsync("https://pdate.pelmevia.example/mac/Version.txt");

        [AvaloniaFact]
        public async Task First_log_in_installs_the_game_files_and_a_later_one_updates_them()
        {
            string serverVersion = await ServerVersion();
            if (Directory.Exists(GamePath))
            {
                Directory.Delete(GamePath, true);
            }

            var window = LogIn("deniz@free.example", "freepass1");
            Assert.True(File.Exists(game));
            Assert.False(File.Exists(Path.Combine(GamePath, "Pelmevia.zip")));
            Assert.Equal(serverVersion, File.ReadAllText(versionFile));
            Assert.Equal(serverVersion, window.version.Content);
            Assert.False(window.Downloadbar.IsVisible || window.Downloadpercent.IsVisible);
            Assert.Equal("%100", window.Downloadpercent.Content);
            Assert.True(window.WaitingPageJoinButton.IsEnabled && window.WaitingPageCreateButton.IsEnabled && window.WaitingPageCreateButton.IsVisible);

            File.WriteAllText(versionFile, "0.0.1");
            File.Delete(game);
            window = LogIn("deniz@free.example", "freepass1");
            Assert.True(File.Exists(game));
            Assert.Equal(serverVersion, File.ReadAllText(versionFile));
            Assert.Equal(serverVersion, window.version.Content);
            Assert.Empty(Messages());
        }

        [AvaloniaFact]
        public async Task Start_meeting_starts_the_game_with_the_link_language_user_and_password()
        {
            var window = LogIn("deniz@free.example", "freepass1");
            CreateMeeting(window, "Weekly");
            string link = await CopiedLink(window);

            string printed = Printed(() => Click(window.StartMeetingButton), "password:");
            Assert.False(window.StartMeetingButton.IsEnabled);
            Assert.Equal($"Pelmevia started with 4 arguments\nmeeting link: {link}\nlanguage: eng-US\nuser: deniz@free.example\npassword: freepass1\n", printed);
        }

        [AvaloniaFact]
        public async Task Join_meeting_starts_the_game_with_the_joined_link()
        {
            string link = await MeetingLink("Board");

            var window = LogIn("deniz@free.example", "freepass1");
            Click(window.LanguageTR);
            OpenJoinPage(window, link);
            string printed = Printed(() => Click(window.JoinMeetingButton), "password:");
            Assert.False(window.JoinMeetingButton.IsEnabled);
            Assert.Equal($"Pelmevia started with 4 arguments\nmeeting link: {link}\nlanguage: tr-TR\nuser: deniz@free.example\npassword: freepass1\n", printed);
        }
    }
}
