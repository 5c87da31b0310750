using System;
using Avalonia.Headless.XUnit;
using PelmeviaGameLauncher.Properties;
using Xunit;
using static RenbeDor.Tests.Launcher;

namespace RenbeDor.Tests
{
    public class AccountTests
    {
        [AvaloniaFact]
        public void Log_in_greets_a_free_user_and_a_member_of_a_premium_company()
        {
            var window = Start();
            window.Usernamelogininfo.Text = "deniz@free.example";
            window.Passwordlogininfo.Text = "freepass1";
            Enter(window.Passwordlogininfo);
            Assert.True(window.WaitingPage.IsVisible);
            Assert.False(window.Loginpage.IsVisible);
            Assert.Equal("Hello Deniz, your free membership is active.", window.Info.Text);
            Assert.Equal("With a free membership you can create and join meetings.", window.InfoJrM.Text);

            window = LogIn("ece@premium.example", "premiumpass1");
            Assert.True(window.WaitingPage.IsVisible);
            Assert.Equal("Hello Ece, your premium membership is active.", window.InfoJ.Text);
            Assert.Equal("With your company's premium membership you can create and join meetings.", window.InfoJrJ.Text);
            Assert.Empty(Messages());
        }

        [AvaloniaFact]
        public void Remember_me_keeps_the_login_in_the_settings_else_they_are_cleared()
        {
            LogIn("deniz@free.example", "freepass1", remember: true);
            Settings.Default.Reload();
            Assert.Equal("deniz@free.example", Settings.Default.email);
            Assert.Equal("freepass1", Settings.Default.password);
            Assert.True(Settings.Default.check);

            LogIn("deniz@free.example", "freepass1", remember: false);
            Settings.Default.Reload();
            Assert.True(string.IsNullOrEmpty(Settings.Default.email));
            Assert.True(string.IsNullOrEmpty(Settings.Default.password));
            Assert.False(Settings.Default.check);
        }

        [AvaloniaFact]
        public void Log_in_errors_stay_on_the_login_page()
        {
            var window = LogIn("", "");
            window.Passwordlogininfo.Text = "wrongpass";
            Click(window.Loginbutton);
            window.Usernamelogininfo.Text = "deniz@free.example";
            Enter(window.Usernamelogininfo);
            Assert.Equal(new[] { "Please fill in all the boxes.", "Please fill in all the boxes.", "The e-mail or the password is wrong." }, Messages());
            Assert.True(window.Loginpage.IsVisible);
        }

        [AvaloniaFact]
        public void Register_opens_the_email_page_and_the_arrows_go_back()
        {
            var window = Start();
            Click(window.Registerbutton);
            Assert.True(window.Registerpage.IsVisible && window.LanguageTRBack.IsVisible);
            Click(window.LeftArrowButtonRegisterpage);
            Assert.True(window.Loginpage.IsVisible && window.LanguageTR.IsVisible);
            Assert.False(window.Registerpage.IsVisible || window.LanguageTRBack.IsVisible);

            Click(window.Registerbutton);
            window.Usernameregisterinfo.Text = "Can";
            window.Emailregisterinfo.Text = "can" + Guid.NewGuid().ToString("N") + "@free.example";
            window.Passwordregisterinfo.Text = "canpass12";
            window.Passwordagainregisterinfo.Text = "canpass12";
            Enter(window.Passwordagainregisterinfo);
            Assert.Empty(Messages());
            Assert.True(window.EmailPage.IsVisible);
            Assert.False(window.Registerpage.IsVisible);
            Click(window.LeftArrowButtonEmailpage);
            Assert.True(window.Loginpage.IsVisible);
            Assert.False(window.EmailPage.IsVisible);
        }

        [AvaloniaFact]
        public void Register_rules_give_their_messages()
        {
            var window = Start();
            Click(window.Registerbutton);
            Click(window.Submitbutton);
            window.Usernameregisterinfo.Text = "Can";
            window.Emailregisterinfo.Text = "can@free.example";
            foreach (var (password, again) in new[] { ("short12", "short12"), (new string('p', 33), new string('p', 33)), ("canpass12", "canpass13") })
            {
                window.Passwordregisterinfo.Text = password;
                window.Passwordagainregisterinfo.Text = again;
                Click(window.Submitbutton);
            }
            window.Passwordagainregisterinfo.Text = "canpass12";
            window.Emailregisterinfo.Text = "can at free.example";
            Click(window.Submitbutton);
            window.Emailregisterinfo.Text = "deniz@free.example";
            Click(window.Submitbutton);
            Assert.Equal(new[]
            {
                "Please fill in all the boxes.", "The password must be 8 to 32 characters long.", "The password must be 8 to 32 characters long.",
                "The passwords do not match.", "The e-mail address is not valid.", "An account with this e-mail already exists."
            }, Messages());
            Assert.True(window.Registerpage.IsVisible);
        }

        [AvaloniaFact]
        public void Forgot_password_opens_the_reset_page_in_the_browser()
        {
            var window = Start();
            string printed = Printed(() => Click(window.Forgotpassbutton), "forgotpassword");
            Assert.Contains("xdg-open: https://ui.api.pelmevia.example/forgotpassword", printed);
        }

        [AvaloniaFact]
        public void Log_out_returns_to_the_login_page_and_clears_the_settings()
        {
            var window = LogIn("deniz@free.example", "freepass1", remember: true);
            Click(window.WaitingPageCreateButton);
            window.Newmeetinginfo.Text = "Draft";
            Click(window.LogoutM);
            Assert.True(window.Loginpage.IsVisible);
            Assert.False(window.MeetingPage.IsVisible || window.LanguageTRBack.IsVisible);
            Assert.True(string.IsNullOrEmpty(window.Usernamelogininfo.Text + window.Passwordlogininfo.Text + window.Newmeetinginfo.Text));
            Assert.False(window.RememberCheck.IsChecked);
            Settings.Default.Reload();
            Assert.True(string.IsNullOrEmpty(Settings.Default.email));
            Assert.False(Settings.Default.check);

            window = LogIn("deniz@free.example", "freepass1");
            Click(window.WaitingPageJoinButton);
            Click(window.LogoutJ);
            Assert.True(window.Loginpage.IsVisible);
            Assert.False(window.JoinPage.IsVisible);
            Assert.Equal("", window.Info.Text);
        }
    }
}
