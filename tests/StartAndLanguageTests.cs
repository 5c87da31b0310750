using Avalonia;
using Avalonia.Headless.XUnit;
using PelmeviaGameLauncher.Properties;
using Xunit;
using static RenbeDor.Tests.Launcher;

namespace RenbeDor.Tests
{
    public class StartAndLanguageTests
    {
        [AvaloniaFact]
        public void Start_opens_the_login_page_in_English_with_the_remembered_settings()
        {
            Start();
            Settings.Default.email = "ann@example.com";
            Settings.Default.password = "password1";
            Settings.Default.check = true;
            Settings.Default.Save();
            Settings.Default.Reload();

            var window = Start();

            Assert.True(window.Loginpage.IsVisible);
            Assert.False(window.Registerpage.IsVisible || window.EmailPage.IsVisible || window.WaitingPage.IsVisible
                         || window.MeetingPage.IsVisible || window.JoinPage.IsVisible);
            Assert.True(window.LanguageTR.IsVisible && window.LanguageENG.IsVisible);
            Assert.False(window.LanguageTRBack.IsVisible || window.LanguageENGBack.IsVisible);
            Assert.False(window.Nowifi.IsVisible || window.Nowificonnection.IsVisible || window.Downloadbar.IsVisible);
            Assert.Equal("Log in", window.Loginbutton.Content);
            Assert.Equal("ann@example.com", window.Usernamelogininfo.Text);
            Assert.Equal("password1", window.Passwordlogininfo.Text);
            Assert.True(window.RememberCheck.IsChecked);
        }

        [AvaloniaFact]
        public void Language_buttons_switch_texts_messages_greetings_and_margins()
        {
            var window = Start();

            Click(window.LanguageTR);
            Assert.Equal("Giriş yap", window.Loginbutton.Content);
            Assert.Equal("Ana sayfa", window.Homebutton.Content);
            Assert.StartsWith("Merhaba", window.Info.Text);
            Assert.StartsWith("Ücretsiz üyelikle", window.InfoJrM.Text);
            Assert.Equal(new Thickness(36, 43, 0, 0), window.Homebutton.Margin);
            Assert.Equal(new Thickness(312, 0, 0, 31), window.Sharebutton.Margin);

            Click(window.Registerbutton);
            Click(window.Submitbutton);
            Assert.Equal(new[] { "Lütfen tüm alanları doldurun." }, Messages());

            Click(window.LanguageENGBack);
            Assert.Equal("Sign up", window.Submitbutton.Content);
            Assert.StartsWith("Hello", window.Info.Text);
            Assert.Equal(new Thickness(3, 43, 0, 0), window.Homebutton.Margin);
            Assert.Equal(new Thickness(59, 100, 0, 0), window.Joinmeetingtitle.Margin);
        }
    }
}
