/*
 * Drives a launcher window that signs a user in against a JSON web API, keeps a downloaded game
 * build current, and starts that game with meeting and login values on its command line. Button
 * clicks and Enter presses all go through the Status property, whose setter switches on the
 * ButtonClicks value to show or hide page grids, validate input and call the request methods. A
 * successful login chains LoginRequest, MeRequest, CompanyRequest and CheckForUpdates, which may
 * start an asynchronous zip download that DownloadGameCompletedCallback unpacks. The requests run
 * synchronously on the calling thread and share the access_token, meetingid, meetinglink,
 * meetingid_invalid and membership fields, so the order of these calls decides what a later
 * launch, share or copy uses. Nested classes mirror the JSON bodies, and a nested Version struct
 * holds three-part version numbers.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.IO.Compression;
using MsBox.Avalonia;
using PelmeviaGameLauncher.Properties;
using System.Runtime.InteropServices;
using Avalonia.Controls;
using System.Threading;
using Microsoft.Win32;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Layout;
using System.Diagnostics;
using Avalonia;
using NP.Avalonia.Visuals.Behaviors;
using NP.Avalonia.Visuals.ThemingAndL10N;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Dto;
using Avalonia.Controls.Templates;
using Avalonia.Markup.Xaml;
using Avalonia.Platform;
using Avalonia.Threading;
using Avalonia.Styling;
using Button = Avalonia.Controls.Button;
using Image = Avalonia.Controls.Image;
using Label = Avalonia.Controls.Label;

namespace MacLauncher
{
    /// <summary>
    /// Owns every page of the launcher as a Grid that is toggled through IsVisible. The four
    /// language buttons come in two pairs: the plain pair is shown on the login and waiting pages,
    /// and the Back pair is shown on the register, meeting and join sub-pages. Both pairs trigger
    /// the same language action.
    /// </summary>
    public class MainWindow : Window
    {
        /// <summary>
        /// Only records the last action requested; all behavior lives in the setter below.
        /// </summary>
        private ButtonClicks _status;
        /// <summary>
        /// Assigning Status runs the matching action every time, even when the value equals the
        /// current one, so the property works as a command dispatcher rather than as stored state.
        /// Callers that set languageButton or BackButtonName must do so before the assignment,
        /// because the language and back branches read those fields while the setter runs.
        /// </summary>
        internal ButtonClicks Status
        {
            get => _status;

            set
            {
                _status = value;

                switch (_status)
                {
                    case ButtonClicks.login:
                        {
                            // IsConnectedToInternet pings synchronously, sets the internet field
                            // and toggles the offline icon. Each branch that tests internet must
                            // call it first, because otherwise the field holds the result of an
                            // earlier check.
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // Both fields must be non-empty. A null Text counts as empty, so a
                                // fresh TextBox and one cleared by logout are treated alike.
                                if (Usernamelogininfo.Text == null || Usernamelogininfo.Text == "" || Passwordlogininfo.Text == null || Passwordlogininfo.Text == "")
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorFillBoxes"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    // ShowWindowAsync is not awaited, so the dialog opens without
                                    // blocking and the setter returns at once.
                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                }
                                else
                                {
                                    // These copies outlive this call, because LaunchArgumentValues
                                    // later passes them to the game process.
                                    usernameLogin = Usernamelogininfo.Text;
                                    passwordLogin = Passwordlogininfo.Text; 

                                    // With the box ticked, the values are saved so that the
                                    // constructor can prefill them on the next start. check
                                    // receives RememberCheckAuto, which starts as true, so the
                                    // checkbox comes back ticked.
                                    if (RememberCheck.IsChecked == true)
                                    {
                                        PelmeviaGameLauncher.Properties.Settings.Default.email = usernameLogin;
                                        PelmeviaGameLauncher.Properties.Settings.Default.password = passwordLogin;
                                        PelmeviaGameLauncher.Properties.Settings.Default.check = RememberCheckAuto;
                                    }
                                    else
                                    {
                                        // Clearing all three keys means the next start shows empty
                                        // fields and an unticked box.
                                        PelmeviaGameLauncher.Properties.Settings.Default.password = null;
                                        PelmeviaGameLauncher.Properties.Settings.Default.email = null;
                                        PelmeviaGameLauncher.Properties.Settings.Default.check = false;
                                    }

                                    // Save persists the settings before the network call, so the
                                    // remembered values are stored even if the login then fails.
                                    PelmeviaGameLauncher.Properties.Settings.Default.Save();

                                    // LoginRequest blocks until the server answers and, on
                                    // success, moves to the waiting page itself.
                                    LoginRequest(usernameLogin, passwordLogin);   
                                }
                            }
                        }
                        break;
                    case ButtonClicks.register:
                        {
                            // Opening a sub-page swaps the language buttons to the Back pair; the
                            // back and logout branches swap them back.
                            Loginpage.IsVisible = false;
                            Registerpage.IsVisible = true;
                            LanguageTR.IsVisible = false;
                            LanguageENG.IsVisible = false;
                            LanguageTRBack.IsVisible = true;
                            LanguageENGBack.IsVisible = true;

                        }
                        break;
                    case ButtonClicks.submit:
                        {
                            IsConnectedToInternet();

                            // All four fields must be filled before any other rule is checked. The
                            // order of this else-if chain decides which single message the user
                            // sees.
                            if (Usernameregisterinfo.Text == null || Usernameregisterinfo.Text == "" || Emailregisterinfo.Text == null || Emailregisterinfo.Text == "" || Passwordregisterinfo.Text == null || Passwordregisterinfo.Text == "" || Passwordagainregisterinfo.Text == null || Passwordagainregisterinfo.Text == "")
                            {
                                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                {
                                    CanResize = false,
                                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorFillBoxes"),
                                    ShowInCenter = true,
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                    SizeToContent = SizeToContent.WidthAndHeight,
                                    MinWidth = 300
                                };

                                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                            }
                            else if (Passwordregisterinfo.Text.Length < 8 || Passwordregisterinfo.Text.Length > 32)
                            {
                                // Reached when the password length lies outside 8 to 32 characters
                                // inclusive: 7 characters lands here, 8 and 32 pass, and 33 lands
                                // here again.
                                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                {
                                    CanResize = false,
                                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorWeakPassword"),
                                    ShowInCenter = true,
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                };

                                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                            }
                            else if (Passwordregisterinfo.Text != Passwordagainregisterinfo.Text)
                            {
                                // Reached when both passwords have a valid length but differ. The
                                // comparison is ordinal and case-sensitive, so Secret12 and
                                // secret12 do not match.
                                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                {
                                    CanResize = false,
                                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorPasswordMatch"),
                                    ShowInCenter = true,
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                };

                                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                            }
                            else if (IsValidEmail(Emailregisterinfo.Text) == false)
                            {
                                // IsValidEmail rejects text that MailAddress cannot parse or that
                                // parses to a different address.
                                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                {
                                    CanResize = false,
                                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmailnotValid"),
                                    ShowInCenter = true,
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                };

                                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                            }
                            else
                            {
                                // These copies only feed RegisterRequest; the register page
                                // controls still hold the entered text.
                                usernameRegister = Usernameregisterinfo.Text;
                                emailRegister = Emailregisterinfo.Text;
                                passwordRegister = Passwordregisterinfo.Text;
                                passwordAgainRegister = Passwordagainregisterinfo.Text;

                                // LocalizationInfo is sent as the lang field, so the account
                                // language is whichever language the buttons last selected, eng-US
                                // by default.
                                RegisterRequest(usernameRegister, emailRegister, passwordRegister, passwordAgainRegister, LocalizationInfo);
                            }

                        }
                        break;
                    case ButtonClicks.back:
                        {
                            // The back arrows only act while the ping succeeds. Offline, the click
                            // does nothing except show the offline icon.
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // BackButtonName was set by CommonClickHandler just before Status
                                // was assigned. Each arrow returns to the page it was opened from:
                                // the register and email pages go back to login, and the meeting
                                // and join pages go back to the waiting page.
                                if (BackButtonName == "LeftArrowButtonRegisterpage")
                                {
                                    Registerpage.IsVisible = false;
                                    Loginpage.IsVisible = true;
                                    LanguageTR.IsVisible = true;
                                    LanguageENG.IsVisible = true;
                                    LanguageTRBack.IsVisible = false;
                                    LanguageENGBack.IsVisible = false;
                                }
                                else if (BackButtonName == "LeftArrowButtonEmailpage")
                                {
                                    EmailPage.IsVisible = false;
                                    Loginpage.IsVisible = true;
                                    LanguageTR.IsVisible = true;
                                    LanguageENG.IsVisible = true;
                                    LanguageTRBack.IsVisible = false;
                                    LanguageENGBack.IsVisible = false;
                                }
                                else if (BackButtonName == "LeftArrowButtonMeetingpage")
                                {
                                    MeetingPage.IsVisible = false;
                                    WaitingPage.IsVisible = true;
                                    LanguageTR.IsVisible = true;
                                    LanguageENG.IsVisible = true;
                                    LanguageTRBack.IsVisible = false;
                                    LanguageENGBack.IsVisible = false;
                                }
                                else if (BackButtonName == "LeftArrowButtonJoinpage")
                                {
                                    JoinPage.IsVisible = false;
                                    WaitingPage.IsVisible = true;
                                    LanguageTR.IsVisible = true;
                                    LanguageENG.IsVisible = true;
                                    LanguageTRBack.IsVisible = false;
                                    LanguageENGBack.IsVisible = false;
                                }
                            }
                        }
                        break;
                    case ButtonClicks.logout:
                        {
                            // Only one of the meeting and join pages is expected to be visible.
                            // Whichever one it is gets hidden, and the language buttons return to
                            // the plain pair.
                            if (MeetingPage.IsVisible == true)
                            {
                                MeetingPage.IsVisible = false;
                                LanguageTR.IsVisible = true;
                                LanguageENG.IsVisible = true;
                                LanguageTRBack.IsVisible = false;
                                LanguageENGBack.IsVisible = false;
                            }
                            else if (JoinPage.IsVisible == true)
                            {
                                JoinPage.IsVisible = false;
                                LanguageTR.IsVisible = true;
                                LanguageENG.IsVisible = true;
                                LanguageTRBack.IsVisible = false;
                                LanguageENGBack.IsVisible = false;
                            }
                            
                            // Logout resets the visible input and forgets the saved credentials,
                            // so the next start also shows an empty login form.
                            Loginpage.IsVisible = true;
                            Newmeetinginfo.Text = "";
                            Joinmeetinginfo.Text = "";
                            Usernamelogininfo.Text = null;
                            Passwordlogininfo.Text = null;
                            RememberCheck.IsChecked = false;
                            PelmeviaGameLauncher.Properties.Settings.Default.password = null;
                            PelmeviaGameLauncher.Properties.Settings.Default.email = null;
                            PelmeviaGameLauncher.Properties.Settings.Default.check = false;
                            PelmeviaGameLauncher.Properties.Settings.Default.Save();
                            Info.Text = "";
                            // ShowMeetingTitle checks the MeetingTitle field, not its argument.
                            // With no meeting fetched yet it changes nothing; after a meeting has
                            // been fetched, it sets both title labels to the localized prefix
                            // followed by a space.
                            ShowMeetingTitle("");
                        }
                        break;
                    case ButtonClicks.newmeeting:
                        {
                            // Opens the meeting page without any network work; the meeting itself
                            // is only created when Newmeetingbutton is pressed.
                            WaitingPage.IsVisible = false;
                            MeetingPage.IsVisible = true;
                            LanguageTR.IsVisible = false;
                            LanguageENG.IsVisible = false;
                            LanguageTRBack.IsVisible = true;
                            LanguageENGBack.IsVisible = true;
                        }
                        break;
                    case ButtonClicks.newmeetingstart:
                        {
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // An empty title stops here, before any request is sent.
                                if (Newmeetinginfo.Text == null || Newmeetinginfo.Text == "")
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmptyMeetingName"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                }
                                else
                                {
                                    // CreateNewMeetingRequest sets meetinglink and meetingid only
                                    // when the server reports success. On failure it shows its own
                                    // message and leaves meetinglink as it was, so the check below
                                    // only stops the flow while meetinglink is still empty.
                                    CreateNewMeetingRequest(Newmeetinginfo.Text);
                                    if (meetinglink == null || meetinglink == "")
                                    {
                                        break;
                                    }
                                    // This flag unlocks the startM branch, which refuses to launch
                                    // until this line has run once.
                                    newmeetingstartclicked = true;
                                    // The id is cut back out of the link. Remove drops the
                                    // 23-character scheme prefix and Substring keeps the next 37
                                    // characters. For a link built by CreateNewMeetingRequest,
                                    // those 37 characters begin with the slash separator, so
                                    // meetingid becomes a slash followed by the first 36
                                    // characters of the id. A link shorter than 23 + 37 = 60
                                    // characters makes Substring throw
                                    // ArgumentOutOfRangeException.
                                    meetingid = meetinglink.Remove(0, pelmeviaLinkPrefix.Length).Substring(0, 37);
                                    // The whole link, including its pwd query, becomes the first
                                    // value passed to the game.
                                    launchParameter = meetinglink;

                                    // MeetingRequest checks the id with the server and sets
                                    // meetingid_invalid, which gates both launch branches.
                                    MeetingRequest(meetingid);
                                }
                            }
                        }
                        break;
                    case ButtonClicks.startM:
                        {
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // The title box must still hold text; clearing it after creating a
                                // meeting blocks the start.
                                if (Newmeetinginfo.Text == null || Newmeetinginfo.Text == "")
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmptyMeetingName"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    break;
                                }
                            else if (newmeetingstartclicked == false)
                                {
                                    // Requires a created meeting. newmeetingstartclicked is only
                                    // set after a successful create, so a typed title on its own
                                    // cannot start the game.
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorMeetingLink"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    break;
                                }

                                // On Windows, a second launch is refused while any process with
                                // the game's name is running. GetProcessesByName matches the
                                // process name without its extension.
                                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                {
                                    if (Process.GetProcessesByName("Pelmevia").Length > 0)
                                    {
                                        MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                        {
                                            CanResize = false,
                                            ContentMessage = _languageThemeLoader?.GetResource<string>("AlreadyRunning"),
                                            ShowInCenter = true,
                                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                            ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                            SizeToContent = SizeToContent.WidthAndHeight,
                                            MinWidth = 300
                                        };

                                        MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                        break;
                                    }
                                }

                                // Any exception from building the arguments or starting the
                                // process is reported with the file-location message.
                                try
                                {
                                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                    {
                                        // When the executable is missing on Windows, nothing is
                                        // started and no message appears.
                                        if (File.Exists(gameExe))
                                        {
                                            // UseShellExecute lets the shell start the executable.
                                            // The arguments come from BuildLaunchArguments, quoted
                                            // for the Windows command line, and the working
                                            // directory is the folder unpacked from the game zip.
                                            ProcessStartInfo startInfo = new ProcessStartInfo(gameExe)
                                            {
                                                UseShellExecute = true,
                                                Arguments = BuildLaunchArguments(),
                                                WorkingDirectory = Path.Combine(gamePath, "Pelmevia")
                                            };

                                            // meetingid_invalid reflects the last MeetingRequest.
                                            // It starts as true, so no launch happens until a
                                            // meeting id has been confirmed.
                                            if (meetingid_invalid == false)
                                            {
                                                Process.Start(startInfo);
                                                // The button stays disabled for 10000 ms, ten
                                                // seconds, and is then re-enabled on the UI thread
                                                // by a one-shot timer; clicks in that window do
                                                // nothing.
                                                StartMeetingButton.IsEnabled = false;
                                                DispatcherTimer.RunOnce(() => StartMeetingButton.IsEnabled = true, TimeSpan.FromMilliseconds(10000));
                                            }
                                        }
                                    }
                                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                    {
                                        ProcessStartInfo startInfo = new ProcessStartInfo(gameExe)
                                        {
                                            UseShellExecute = true,
                                            Arguments = BuildLaunchArguments(),
                                            WorkingDirectory = gamePath
                                        };

                                        if (meetingid_invalid == false)
                                        {
                                            // On macOS and Linux the launch goes through the open
                                            // command built by OpenStartInfo, which passes the app
                                            // bundle path and then the launch values after --args.
                                            Process.Start(OpenStartInfo());
                                            StartMeetingButton.IsEnabled = false;
                                            DispatcherTimer.RunOnce(() => StartMeetingButton.IsEnabled = true, TimeSpan.FromMilliseconds(10000));
                                        }
                                    }
                                }
                                catch
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorFileLocation"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                }

                            }
                        }
                        break;
                    case ButtonClicks.joinmeeting:
                        {
                            // Prefills the join box with meetinglink. It holds the link passed on
                            // the command line or the last created meeting link, and is empty if
                            // there is neither.
                            WaitingPage.IsVisible = false;
                            JoinPage.IsVisible = true;
                            LanguageTR.IsVisible = false;
                            LanguageENG.IsVisible = false;
                            LanguageTRBack.IsVisible = true;
                            LanguageENGBack.IsVisible = true;
                            Joinmeetinginfo.Text = meetinglink;   
                        }
                        break;
                    case ButtonClicks.joinmeetingstart:
                        {
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // An empty join box stops here, before any parsing.
                                if (Joinmeetinginfo.Text == null || Joinmeetinginfo.Text == "")
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmptyJoinLink"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };

                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    break;
                                }
                            else if (Joinmeetinginfo.Text.Length < 73)
                                {
                                    // Text shorter than 73 characters is rejected before the
                                    // Remove and Substring calls below, which need at least 23 +
                                    // 37 = 60 characters in the scheme form.
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorFormat"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                    };
                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    break;
                                }

                                // A link in the files-host form is rewritten to the scheme form.
                                // Removing one character less than the prefix length keeps the
                                // prefix's final slash, so the result is the scheme prefix, a
                                // slash, then the rest. A 73-character files link shrinks by 30
                                // and grows by 23 to 66 characters, which is still enough for the
                                // id slice.
                                if (Joinmeetinginfo.Text.StartsWith(filesLinkPrefix))
                                    {
                                        
                                        Joinmeetinginfo.Text = Joinmeetinginfo.Text.Remove(0, filesLinkPrefix.Length - 1);
                                        Joinmeetinginfo.Text = pelmeviaLinkPrefix + Joinmeetinginfo.Text;
                                    }

                                    // The first 23 characters are dropped whatever they contain,
                                    // so the 37 characters kept are a slash plus the id only when
                                    // the text is in scheme form by now.
                                    meetingid = Joinmeetinginfo.Text.Remove(0, pelmeviaLinkPrefix.Length).Substring(0, 37);
                                    launchParameter = Joinmeetinginfo.Text;

                                    // Unlike the create flow, the launch follows right after this
                                    // lookup in the same click, so meetingid_invalid is already up
                                    // to date when the branches below read it.
                                    MeetingRequest(meetingid);


                                    try
                                    {
                                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                                        {
                                            if (File.Exists(gameExe))
                                            {
                                                ProcessStartInfo startInfo = new ProcessStartInfo(gameExe)
                                                {
                                                    UseShellExecute = true,
                                                    Arguments = BuildLaunchArguments(),
                                                    WorkingDirectory = Path.Combine(gamePath, "Pelmevia")
                                                };

                                                if (meetingid_invalid == false)
                                                {
                                                    Process.Start(startInfo);
                                                    JoinMeetingButton.IsEnabled = false;
                                                    DispatcherTimer.RunOnce(() => JoinMeetingButton.IsEnabled = true, TimeSpan.FromMilliseconds(10000));
                                                }
                                            }
                                        }
                                        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                                        {
                                            ProcessStartInfo startInfo = new ProcessStartInfo(gameExe)
                                            {
                                                UseShellExecute = true,
                                                Arguments = BuildLaunchArguments(),
                                                WorkingDirectory = gamePath
                                            };

                                            if (meetingid_invalid == false)
                                            {
                                                Process.Start(OpenStartInfo());
                                                JoinMeetingButton.IsEnabled = false;
                                                DispatcherTimer.RunOnce(() => JoinMeetingButton.IsEnabled = true, TimeSpan.FromMilliseconds(10000));
                                            }
                                        }
                                    }
                                    catch
                                    {
                                        MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                        {
                                            CanResize = false,
                                            ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorFileLocation"),
                                            ShowInCenter = true,
                                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                            ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                            SizeToContent = SizeToContent.WidthAndHeight,
                                            MinWidth = 300
                                        };

                                        MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    }

                            }   
                        }
                        break;
                    case ButtonClicks.language:
                        {
                            
                            // languageButton was set by CommonClickHandler. Any other value keeps
                            // the previous language and margins but still reapplies the texts
                            // below.
                            if (languageButton == "ENG")
                            {
                                language = "English";
                                LocalizationInfo = "eng-US";
                                // Each language has its own fixed margins for the header buttons
                                // and page labels. These values only position controls.
                                Homebutton.Margin = new Thickness(3, 43, 0, 0);
                                ContactUsbutton.Margin = new Thickness(333, 43, 0, 0);
                                WhatsNewbutton.Margin = new Thickness(663, 43, 0, 0);
                                Faqbutton.Margin = new Thickness(993, 43, 0, 0);
                                Joinmeeting.Margin = new Thickness(265, 490, 0, 0);
                                Newmeeting.Margin = new Thickness(90, 490, 0, 0);
                                Newmeetingtitle.Margin = new Thickness(65, 100, 0, 0);
                                Sharebutton.Margin = new Thickness(331, 0, 0, 31);
                                Joinmeetingtitle.Margin = new Thickness(59, 100, 0, 0);
                            }
                            else if(languageButton == "TR")
                            {
                                language = "Turkish";
                                LocalizationInfo = "tr-TR";
                                Homebutton.Margin = new Thickness(36, 43, 0, 0);
                                ContactUsbutton.Margin = new Thickness(366, 43, 0, 0);
                                WhatsNewbutton.Margin = new Thickness(699, 43, 0, 0);
                                Faqbutton.Margin = new Thickness(1026, 43, 0, 0);
                                Joinmeeting.Margin = new Thickness(273, 490, 0, 0);
                                Newmeeting.Margin = new Thickness(93, 490, 0, 0);
                                Newmeetingtitle.Margin = new Thickness(67, 100, 0, 0);
                                Sharebutton.Margin = new Thickness(312, 0, 0, 31);
                                Joinmeetingtitle.Margin = new Thickness(85, 100, 0, 0);
                            }
                            
                            // Changing the theme id swaps the localized resource set. Texts built
                            // by string concatenation are not bound to it, so ShowMeetingTitle and
                            // the greeting methods must run again to pick up the new strings.
                            OnSelectedLanguageChanged(language);
                            ShowMeetingTitle(MeetingTitle);

                            // UserCompanyMembership equals premium only after CompanyRequest
                            // succeeded with that value. Every other user, including one whose
                            // company request failed, gets the free texts.
                            if (UserCompanyMembership == "premium")
                            {
                                SwitchLanguageInfoPremium();
                            }
                            else
                            {
                                SwitchLanguageInfoFree();
                            }

                        }
                        break;
                    case ButtonClicks.share:
                        {
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // Sharing needs a link from a created meeting or the command line;
                                // the empty-name message is reused for this case.
                                if (meetinglink == null || meetinglink == "")
                                {
                                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                    {
                                        CanResize = false,
                                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmptyMeetingName"),
                                        ShowInCenter = true,
                                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                        SizeToContent = SizeToContent.WidthAndHeight,
                                        MinWidth = 300
                                    };
                                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                }
                                else
                                {
                                    try
                                    {
                                        string mailbody = "";

                                        // The body holds the scheme prefix followed by meetingid,
                                        // which after a create or join starts with a slash. Then
                                        // comes %3F, the percent-encoded question mark, and the
                                        // fixed pwd value that CreateNewMeetingRequest also sends.
                                        // Any language other than the two handled leaves the body
                                        // empty.
                                        if (language == "English")
                                        {
                                            mailbody = "Join PelmeVia Meeting: " + pelmeviaLinkPrefix + meetingid + "%3Fpwd=password";
                                        }
                                        else if (language == "Turkish")
                                        {
                                            mailbody = "PelmeVia toplantısına katılın: " + pelmeviaLinkPrefix + meetingid + "%3Fpwd=password";
                                        }

                                        // UseShellExecute hands the mailto URI to the default mail
                                        // handler. The subject is the text of MeetingTitleM,
                                        // localized prefix included, and neither part is escaped
                                        // here.
                                        Process.Start(new ProcessStartInfo("mailto:?body=" + mailbody + "&subject=" + MeetingTitleM.Text)
                                        {
                                            UseShellExecute = true
                                        });
                                    }
                                    catch (Exception ex)
                                    {
                                        // Any failure to start the mail handler shows the full
                                        // exception text.
                                        MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                        {
                                            CanResize = false,
                                            ContentMessage = ex.ToString(),
                                            ShowInCenter = true,
                                            WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                            ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                            SizeToContent = SizeToContent.WidthAndHeight,
                                            MinWidth = 300
                                        };
                                        MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                                    }

                                }

                            }
                        }
                        break;
                    case ButtonClicks.forgotpassword:
                        {
                            IsConnectedToInternet();

                            if (!internet)
                            {
                                break;
                            }
                            else
                            {
                                // Opens the password-reset page in the default browser through the
                                // shell, and only when the ping succeeded.
                                Process.Start(new ProcessStartInfo("https://ui.api.pelmevia.example/forgotpassword")
                                {
                                    UseShellExecute = true
                                });
                            }
                        }
                        break;
                    case ButtonClicks.copylink:
                        {
                            // Copying needs no connectivity check because it only puts text on the
                            // clipboard.
                            if (meetinglink == null || meetinglink == "")
                            {
                                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                                {
                                    CanResize = false,
                                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorEmptyMeetingName"),
                                    ShowInCenter = true,
                                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                                    SizeToContent = SizeToContent.WidthAndHeight,
                                    MinWidth = 300
                                };
                                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                            }
                            else
                            {
                                // SetTextAsync is not awaited, so the copy finishes in the
                                // background after the setter returns.
                                Clipboard.SetTextAsync(meetinglink);
                            }
                        }
                        break;
                    // custom has no action.
                    case ButtonClicks.custom:
                        break;
                }
            }
        }

        /// <summary>
        /// The login values are kept after LoginRequest for the game launch. The initial single
        /// space counts as blank, so LaunchArgumentValues skips these values until a login has run.
        /// </summary>
        string usernameLogin = " ";
        string passwordLogin = " ";

        /// <summary>
        /// Copies of the register form taken just before RegisterRequest.
        /// </summary>
        string usernameRegister = " ";
        string emailRegister = " ";
        string passwordRegister = " ";
        string passwordAgainRegister = " ";

        /// <summary>
        /// Filled by MeRequest and appended to CompanyRoute by CompanyRequest.
        /// </summary>
        string UserDomain = " ";

        /// <summary>
        /// The join branch rewrites links that start with filesLinkPrefix so they start with
        /// pelmeviaLinkPrefix. The 23 characters of the second prefix are what the id extraction
        /// removes.
        /// </summary>
        string filesLinkPrefix = "https://files.pelmevia.example/";
        string pelmeviaLinkPrefix = "pelmevia://pelmevia:com";

        /// <summary>
        /// Every request joins ApiAddress with one of these routes. MeetingRoute has no trailing
        /// slash, so the meeting lookup relies on meetingid starting with a slash, while
        /// CompanyRoute ends with one.
        /// </summary>
        string ApiAddress = "https://api.pelmevia.example";
        string LoginRoute = "/api/auth/login";
        string RegisterRoute = "/api/auth/register";
        string MeRoute = "/api/users/me";
        string MeetingRoute = "/api/meetings";
        string CompanyRoute = "/api/companies/membership/";
        /// <summary>
        /// Bearer token set by a successful login and sent with every later request; logout leaves
        /// it in place.
        /// </summary>
        string access_token = " ";
        string UserName = " ";
        string UserEmail = " ";
        /// <summary>
        /// Holds either the bare id from CreateNewMeetingRequest or the 37-character slice taken
        /// from a link. The slice is what MeetingRequest and the share mail use.
        /// </summary>
        string meetingid = " ";
        /// <summary>
        /// First value handed to the game. It is null until the constructor sets it from the
        /// command line or to a single space.
        /// </summary>
        string launchParameter;
        /// <summary>
        /// The full meeting link, taken from args[1] or from a created meeting. Share and copy
        /// refuse to act while it is empty.
        /// </summary>
        string meetinglink = "";
        /// <summary>
        /// Starts as true, so no launch happens before MeetingRequest has succeeded once.
        /// </summary>
        bool meetingid_invalid = true;
        /// <summary>
        /// Company membership from CompanyRequest; the single space means it is not yet known.
        /// </summary>
        string UserCompanyMembership = " ";
        /// <summary>
        /// The user's own membership from MeRequest, shown in the free greeting texts.
        /// </summary>
        string UserMembership = " ";
        /// <summary>
        /// UriScheme names both the registry key used for link handling and the folder under the
        /// application-data path that holds the game.
        /// </summary>
        const string UriScheme = "pelmevia";
        const string FriendlyName = "Pelmevia Protocol";

        /// <summary>
        /// Paths computed in the constructor and in RegisterUriScheme; until then they hold a
        /// single space.
        /// </summary>
        string rootPath = " ";
        string appdataPath = " ";
        string versionFile = " ";
        string gameZip = " ";
        string gameExe = " ";
        string launcherExe = " ";

        string gamePath = " ";

        /// <summary>
        /// Locale tag sent with registration and passed to the game, either eng-US or tr-TR.
        /// </summary>
        string LocalizationInfo = "eng-US";

        /// <summary>
        /// Title of the last meeting fetched by MeetingRequest; ShowMeetingTitle reads it as its
        /// guard.
        /// </summary>
        string MeetingTitle = "";
        /// <summary>
        /// language is the theme id handed to the theme loader, and languageButton is the pending
        /// choice set by the click handler.
        /// </summary>
        string language = "English";
        string languageButton = "ENG";
        /// <summary>
        /// Result of the last ping; it is true until the first check.
        /// </summary>
        bool internet = true;
        /// <summary>
        /// Name of the back arrow that was clicked, read by the back branch.
        /// </summary>
        string BackButtonName = " ";

        /// <summary>
        /// Stored as the remember flag when the box is ticked; nothing in this class changes it.
        /// </summary>
        bool RememberCheckAuto = true;

        /// <summary>
        /// Command-line arguments, with the executable path at index 0, so a link passed by the
        /// shell handler arrives as args[1].
        /// </summary>
        string[] args;

        /// <summary>
        /// Set after a successful create and checked by the start branch.
        /// </summary>
        bool newmeetingstartclicked = false;

        /// <summary>
        /// Theme loader whose SelectedThemeId chooses the language. Every message text is fetched
        /// through GetResource, and the ?. calls yield null, shown as empty text, if the loader is
        /// null.
        /// </summary>
        readonly ThemeLoader _languageThemeLoader;

        /// <summary>
        /// Control fields filled by InitializeComponent from the names in the XAML. Each stays null
        /// if its name is absent, and the code uses them without null checks.
        /// </summary>
        internal Grid Mainscreen;
        internal Image Background;
        internal Label Nowificonnection;
        internal Image Nowifi;
        internal Button Homebutton;
        internal Button ContactUsbutton;
        internal Button WhatsNewbutton;
        internal Button Faqbutton;
        internal Button LanguageTR;
        internal Button LanguageENG;
        internal Button LanguageTRBack;
        internal Button LanguageENGBack;
        internal ComboBox LanguageDropDown;
        internal Grid Loginpage;
        internal TextBox Usernamelogininfo;
        internal TextBox Passwordlogininfo;
        internal CheckBox RememberCheck;
        internal Label RememberMe;
        internal Button Forgotpassbutton;
        internal Button Loginbutton;
        internal Button Registerbutton;
        internal Grid Registerpage;
        internal Button LeftArrowButtonRegisterpage;
        internal TextBox Usernameregisterinfo;
        internal TextBox Emailregisterinfo;
        internal TextBox Passwordregisterinfo;
        internal TextBox Passwordagainregisterinfo;
        internal Button Submitbutton;
        internal Grid EmailPage;
        internal Button LeftArrowButtonEmailpage;
        internal TextBlock EmailNotification;
        internal Label EmailVerification;
        internal Grid WaitingPage;
        internal TextBlock Info;
        internal Button WaitingPageJoinButton;
        internal Button WaitingPageCreateButton;
        internal Label Joinmeeting;
        internal Label Newmeeting;
        internal ProgressBar Downloadbar;
        internal Label Downloadpercent;
        internal Label version;
        internal Grid MeetingPage;
        internal Button LeftArrowButtonMeetingpage;
        internal Label Newmeetingtitle;
        internal TextBox Newmeetinginfo;
        internal Button Newmeetingbutton;
        internal Button CopyLinkbutton;
        internal Button Sharebutton;
        internal TextBlock InfoM;
        internal TextBlock InfoJrM;
        internal TextBlock MeetingTitleM;
        internal Button LogoutM;
        internal Button StartMeetingButton;
        internal Label versionM;
        internal Grid JoinPage;
        internal Button LeftArrowButtonJoinpage;
        internal Label Joinmeetingtitle;
        internal TextBox Joinmeetinginfo;
        internal TextBlock InfoJ;
        internal TextBlock InfoJrJ;
        internal TextBlock MeetingTitleJ;
        internal Button LogoutJ;
        internal Button JoinMeetingButton;
        internal Label versionJ;

        /// <summary>
        /// Prepares paths and state before the window shows. The current directory is set to the
        /// application's base directory so that RegisterUriScheme points at the launcher next to
        /// it. InitializeComponent must run before the saved settings are copied into the login
        /// controls.
        /// </summary>
        public MainWindow()
        {
        
            args = Environment.GetCommandLineArgs();

            Directory.SetCurrentDirectory(AppContext.BaseDirectory);

            // On macOS and Linux, the .local and .local/share folders in the user profile are
            // created one level at a time if missing, and the current directory is set again
            // afterwards.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                var userfolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

                if (!Directory.Exists(userfolder + "/.local"))
                {
                    Directory.CreateDirectory(userfolder + "/.local");
                }

                if (!Directory.Exists(userfolder + "/.local/share"))
                {
                    Directory.CreateDirectory(userfolder + "/.local/share");
                }
                
                Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            }

            InitializeComponent();

            // Prefills the login form from saved settings. The values are null after a logout or
            // when remember was off.
            Usernamelogininfo.Text = PelmeviaGameLauncher.Properties.Settings.Default.email;
            Passwordlogininfo.Text = PelmeviaGameLauncher.Properties.Settings.Default.password;
            RememberCheck.IsChecked = PelmeviaGameLauncher.Properties.Settings.Default.check;

            // All game files live under the application-data folder, in a subfolder named by
            // UriScheme. On Windows the executable sits in a folder unpacked from the zip; on
            // macOS and Linux gameExe is the app bundle itself.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                gamePath = Path.Combine(appdataPath, UriScheme);
                versionFile = Path.Combine(gamePath, "Version.txt");
                gameZip = Path.Combine(gamePath, "Pelmevia.zip");
                gameExe = Path.Combine(gamePath, "Pelmevia", "pelmevia.exe");
            }
            else if(RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                appdataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                gamePath = Path.Combine(appdataPath, UriScheme);
                versionFile = Path.Combine(gamePath, "Version.txt");
                gameZip = Path.Combine(gamePath, "Pelmevia.zip");
                gameExe = Path.Combine(gamePath, "Pelmevia.app");
            }

            // The theme loader is found by its key in the application's resources; the ?. calls
            // elsewhere tolerate it being null.
            _languageThemeLoader = ResourceTreeHelper.GetThemeLoader(Application.Current.Resources,
                "LanguageLoader");


            // A link passed as the first argument, as the registered shell command does, prefills
            // meetinglink and becomes the launch parameter. The trailing space is removed again by
            // LaunchArgumentValues.
            if (args.Length > 1)
            {
                meetinglink = args[1];
                launchParameter = args[1] + " ";
            }
            else
            {
                launchParameter = " ";
                // The URI scheme is only registered on a plain start, so a start through a link
                // does not rewrite the registry.
                RegisterUriScheme();
            }

            // Creates the game folder so that later downloads and the version file have a place to
            // go.
            if (!Directory.Exists(gamePath))
            {
                Directory.CreateDirectory(gamePath);
            }

        }
        public string PasswordChar { get; set; } = string.Empty;

        /// <summary>
        /// Loads the window's XAML and then fetches each named control into its field with
        /// FindControl, which returns null for a name that is not in the loaded tree.
        /// </summary>
        public void InitializeComponent(bool loadXaml = true, bool attachDevTools = true)
        {
            if (loadXaml)
            {
                AvaloniaXamlLoader.Load(this);
            }

            Mainscreen = this.FindControl<Grid>("Mainscreen");
            Background = this.FindControl<Image>("Background");
            Nowificonnection = this.FindControl<Label>("Nowificonnection");
            Nowifi = this.FindControl<Image>("Nowifi");
            Homebutton = this.FindControl<Button>("Homebutton");
            ContactUsbutton = this.FindControl<Button>("ContactUsbutton");
            WhatsNewbutton = this.FindControl<Button>("WhatsNewbutton");
            Faqbutton = this.FindControl<Button>("Faqbutton");
            LanguageTR = this.FindControl<Button>("LanguageTR");
            LanguageENG = this.FindControl<Button>("LanguageENG");
            LanguageTRBack = this.FindControl<Button>("LanguageTRBack");
            LanguageENGBack = this.FindControl<Button>("LanguageENGBack");
            LanguageDropDown = this.FindControl<ComboBox>("LanguageDropDown");
            Loginpage = this.FindControl<Grid>("Loginpage");
            Usernamelogininfo = this.FindControl<TextBox>("Usernamelogininfo");
            Passwordlogininfo = this.FindControl<TextBox>("Passwordlogininfo");
            RememberCheck = this.FindControl<CheckBox>("RememberCheck");
            RememberMe = this.FindControl<Label>("RememberMe");
            Forgotpassbutton = this.FindControl<Button>("Forgotpassbutton");
            Loginbutton = this.FindControl<Button>("Loginbutton");
            Registerbutton = this.FindControl<Button>("Registerbutton");
            Registerpage = this.FindControl<Grid>("Registerpage");
            LeftArrowButtonRegisterpage = this.FindControl<Button>("LeftArrowButtonRegisterpage");
            Usernameregisterinfo = this.FindControl<TextBox>("Usernameregisterinfo");
            Emailregisterinfo = this.FindControl<TextBox>("Emailregisterinfo");
            Passwordregisterinfo = this.FindControl<TextBox>("Passwordregisterinfo");
            Passwordagainregisterinfo = this.FindControl<TextBox>("Passwordagainregisterinfo");
            Submitbutton = this.FindControl<Button>("Submitbutton");
            EmailPage = this.FindControl<Grid>("EmailPage");
            LeftArrowButtonEmailpage = this.FindControl<Button>("LeftArrowButtonEmailpage");
            EmailNotification = this.FindControl<TextBlock>("EmailNotification");
            EmailVerification = this.FindControl<Label>("EmailVerification");
            WaitingPage = this.FindControl<Grid>("WaitingPage");
            Info = this.FindControl<TextBlock>("Info");
            WaitingPageJoinButton = this.FindControl<Button>("WaitingPageJoinButton");
            WaitingPageCreateButton = this.FindControl<Button>("WaitingPageCreateButton");
            Joinmeeting = this.FindControl<Label>("Joinmeeting");
            Newmeeting = this.FindControl<Label>("Newmeeting");
            Downloadbar = this.FindControl<ProgressBar>("Downloadbar");
            Downloadpercent = this.FindControl<Label>("Downloadpercent");
            version = this.FindControl<Label>("version");
            MeetingPage = this.FindControl<Grid>("MeetingPage");
            LeftArrowButtonMeetingpage = this.FindControl<Button>("LeftArrowButtonMeetingpage");
            Newmeetingtitle = this.FindControl<Label>("Newmeetingtitle");
            Newmeetinginfo = this.FindControl<TextBox>("Newmeetinginfo");
            Newmeetingbutton = this.FindControl<Button>("Newmeetingbutton");
            CopyLinkbutton = this.FindControl<Button>("CopyLinkbutton");
            Sharebutton = this.FindControl<Button>("Sharebutton");
            InfoM = this.FindControl<TextBlock>("InfoM");
            InfoJrM = this.FindControl<TextBlock>("InfoJrM");
            MeetingTitleM = this.FindControl<TextBlock>("MeetingTitleM");
            LogoutM = this.FindControl<Button>("LogoutM");
            StartMeetingButton = this.FindControl<Button>("StartMeetingButton");
            versionM = this.FindControl<Label>("versionM");
            JoinPage = this.FindControl<Grid>("JoinPage");
            LeftArrowButtonJoinpage = this.FindControl<Button>("LeftArrowButtonJoinpage");
            Joinmeetingtitle = this.FindControl<Label>("Joinmeetingtitle");
            Joinmeetinginfo = this.FindControl<TextBox>("Joinmeetinginfo");
            InfoJ = this.FindControl<TextBlock>("InfoJ");
            InfoJrJ = this.FindControl<TextBlock>("InfoJrJ");
            MeetingTitleJ = this.FindControl<TextBlock>("MeetingTitleJ");
            LogoutJ = this.FindControl<Button>("LogoutJ");
            JoinMeetingButton = this.FindControl<Button>("JoinMeetingButton");
            versionJ = this.FindControl<Label>("versionJ");
        }

        /// <summary>
        /// Maps the clicked control's Name to a ButtonClicks action. The source is cast with as, so
        /// a source that is not a Control makes the Name read throw. Marking the event handled
        /// stops it from bubbling to parent controls.
        /// </summary>
        private void CommonClickHandler(object sender, RoutedEventArgs e)
        {
            switch ((e.Source as Control).Name)
            {
                case "Loginbutton":
                    Status = ButtonClicks.login;
                    break;
                case "Registerbutton":
                    Status = ButtonClicks.register;
                    break;
                case "Submitbutton":
                    Status = ButtonClicks.submit;
                    break;
                case "LogoutM":
                    Status = ButtonClicks.logout;
                    break;
                case "LogoutJ":
                    Status = ButtonClicks.logout;
                    break;
                case "Newmeetingbutton":
                    Status = ButtonClicks.newmeetingstart;
                    break;
                case "JoinMeetingButton":
                    Status = ButtonClicks.joinmeetingstart;
                    break;
                case "Sharebutton":
                    Status = ButtonClicks.share;
                    break;
                case "Forgotpassbutton":
                    Status = ButtonClicks.forgotpassword;
                    break;
                // The language buttons set languageButton before Status, because the language
                // branch reads it during the assignment.
                case "LanguageTR":
                    languageButton = "TR";
                    Status = ButtonClicks.language;
                    break;
                case "LanguageENG":
                    languageButton = "ENG";
                    Status = ButtonClicks.language;
                    break;
                case "LanguageTRBack":
                    languageButton = "TR";
                    Status = ButtonClicks.language;
                    break;
                case "LanguageENGBack":
                    languageButton = "ENG";
                    Status = ButtonClicks.language;
                    break;
                // BackButtonName is set first for the same reason: the back branch reads it while
                // the setter runs.
                case "LeftArrowButtonRegisterpage":
                    BackButtonName = "LeftArrowButtonRegisterpage";
                    Status = ButtonClicks.back;
                    break;
                case "LeftArrowButtonEmailpage":
                    BackButtonName = "LeftArrowButtonEmailpage";
                    Status = ButtonClicks.back;
                    break;
                case "LeftArrowButtonMeetingpage":
                    BackButtonName = "LeftArrowButtonMeetingpage";
                    Status = ButtonClicks.back;
                    break;
                case "LeftArrowButtonJoinpage":
                    BackButtonName = "LeftArrowButtonJoinpage";
                    Status = ButtonClicks.back;
                    break;
                case "WaitingPageJoinButton":
                    Status = ButtonClicks.joinmeeting;
                    break;
                case "WaitingPageCreateButton":
                    Status = ButtonClicks.newmeeting;
                    break;
                case "CopyLinkbutton":
                    Status = ButtonClicks.copylink;
                    break;
                case "StartMeetingButton":
                    Status = ButtonClicks.startM;
                    break;
                // The header buttons are recognized but trigger nothing.
                case "Homebutton":
                    break;
                case "ContactUsbutton":
                    break;
                case "WhatsNewbutton":
                    break;
                case "Faqbutton":
                    break;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Setting SelectedThemeId makes the loader switch to the resource set with that id,
        /// English or Turkish. Unlike the ?. calls elsewhere, a null loader throws here.
        /// </summary>
        void OnSelectedLanguageChanged(string language)
        {
            _languageThemeLoader.SelectedThemeId = language;
        }


        /// <summary>
        /// Lets Enter in a text box trigger the same action as its page's button. Other keys are
        /// ignored, and names not listed fall through without effect.
        /// </summary>
        void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            Control control = e.Source as Control;

            if (e.Key == Key.Enter)
            {
                switch (control.Name)
                {
                    case "Usernamelogininfo":
                        Status = ButtonClicks.login;
                        break;
                    case "Passwordlogininfo":
                        Status = ButtonClicks.login;
                        break;
                    case "Usernameregisterinfo":
                        Status = ButtonClicks.submit;
                        break;
                    case "Emailregisterinfo":
                        Status = ButtonClicks.submit;
                        break;
                    case "Passwordregisterinfo":
                        Status = ButtonClicks.submit;
                        break;
                    case "Passwordagainregisterinfo":
                        Status = ButtonClicks.submit;
                        break;
                    case "Newmeetinginfo":
                        Status = ButtonClicks.newmeetingstart;
                        break;
                    case "Joinmeetinginfo":
                        Status = ButtonClicks.joinmeetingstart;
                        break;

                }

            }

        }

        /// <summary>
        /// Collects the values passed to the game in a fixed order: launch parameter, locale, login
        /// name, password. Blank or whitespace-only values are dropped and the rest are trimmed, so
        /// positions shift. Before a login the list holds only the link and the locale, for example
        /// the link followed by eng-US.
        /// </summary>
        private string[] LaunchArgumentValues()
        {
            var values = new List<string>();
            foreach (var value in new[] { launchParameter, LocalizationInfo, usernameLogin, passwordLogin })
            {
                if (!string.IsNullOrWhiteSpace(value))
                {
                    values.Add(value.Trim());
                }
            }
            return values.ToArray();
        }

        /// <summary>
        /// Joins the quoted values with single spaces into one Windows command-line string.
        /// </summary>
        private string BuildLaunchArguments()
        {
            return string.Join(" ", Array.ConvertAll(LaunchArgumentValues(), QuoteArgument));
        }

        /// <summary>
        /// Builds a start request for the open command: the bundle path, then --args, then each
        /// launch value as its own ArgumentList entry. .NET quotes ArgumentList entries itself, so
        /// QuoteArgument is not applied here.
        /// </summary>
        private ProcessStartInfo OpenStartInfo()
        {
            var openInfo = new ProcessStartInfo("open");
            openInfo.ArgumentList.Add(gameExe);
            openInfo.ArgumentList.Add("--args");
            foreach (var value in LaunchArgumentValues())
            {
                openInfo.ArgumentList.Add(value);
            }
            return openInfo;
        }

        /// <summary>
        /// Quotes one value so that a Windows program splitting its command line the usual way gets
        /// it back unchanged. Backslashes are counted and only written once the next character is
        /// known. For example, a b becomes "a b", x"y becomes "x\"y", and C:\my dir\ becomes "C:\my
        /// dir\\".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            // Non-empty text without a space, tab, newline, vertical tab or quote needs no
            // quoting. The empty string fails the length test and becomes a pair of quotes.
            if (value.Length > 0 && value.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return value;
            }

            var sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in value)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, n pending backslashes become 2n+1: n=0 gives one escaping
                // backslash and n=1 gives three. Before any other character, the n backslashes are
                // written unchanged.
                sb.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                backslashes = 0;
                sb.Append(c);
            }
            // Trailing backslashes are doubled so that they do not escape the closing quote; one
            // trailing backslash becomes two.
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }

        static bool IsValidEmail(string email)
        {
            try
            {
                var address = new System.Net.Mail.MailAddress(email);
                return address.Address == email;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Posts the credentials as JSON. On status success it stores the token, loads the profile
        /// and switches to the waiting page. Everything runs synchronously on the caller's thread.
        /// </summary>
        void LoginRequest(string email, string password)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + LoginRoute);
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Method = "POST";
            var json = JsonSerializer.Serialize(new { email = email, password = password });

            // The body is written before the try, so only failures from GetResponse onward reach
            // the catch.
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                streamWriter.Write(json);
            try
            {
                // GetResponse throws for a non-success HTTP status, which lands in the catch
                // below.
                var response = request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var res = streamReader.ReadToEnd();
                    var model = JsonSerializer.Deserialize<UserLogin>(res);
                    // Any status other than success in a readable response leaves the page
                    // unchanged and shows nothing.
                    if (model.status == "success")
                    {
                        access_token = model.access_token;
                        // MeRequest runs before the page switch. If it or anything it calls
                        // throws, the catch below shows the login error and the login page stays
                        // visible, although access_token is already set.
                        MeRequest();

                        Loginpage.IsVisible = false;
                        WaitingPage.IsVisible = true;
                        LanguageTR.IsVisible = true;
                        LanguageENG.IsVisible = true;
                        LanguageTRBack.IsVisible = false;
                        LanguageENGBack.IsVisible = false;
                    }
                }

            }
            catch
            {
                // Every failure, whether network, HTTP status or JSON, is reported with the same
                // login-info message.
                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorLoginInfo"),
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }

        }

        /// <summary>
        /// Shape of the login response. System.Text.Json matches property names case-sensitively by
        /// default, so these lowercase names must equal the JSON keys; missing keys keep the
        /// empty-string defaults.
        /// </summary>
        public class UserLogin
        {
            public string status { get; set; } = string.Empty;
            public string access_token { get; set; } = string.Empty;
            public string refresh_token { get; set; } = string.Empty;
        }


        /// <summary>
        /// Rebuilds the greeting on the waiting, meeting and join pages from localized pieces and
        /// the user's own membership, and adds the free-membership note on the two sub-pages.
        /// Greetings2 is appended straight after the name with no space in between.
        /// </summary>
        public void SwitchLanguageInfoFree()
        {
            Info.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                        _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoM.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                         _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoJrM.Text = _languageThemeLoader?.GetResource<string>("GreetingsFreeMembership") +
                         " " + _languageThemeLoader?.GetResource<string>("Greetings5");

            InfoJ.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                         _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoJrJ.Text = _languageThemeLoader?.GetResource<string>("GreetingsFreeMembership") +
                           " " + _languageThemeLoader?.GetResource<string>("Greetings5");
        }

        /// <summary>
        /// Same layout as the free variant, but shows the company membership and the premium note.
        /// CompanyRequest and the language branch call it when the company membership is premium.
        /// </summary>
        public void SwitchLanguageInfoPremium()
        {
            Info.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                        _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserCompanyMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoM.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                         _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserCompanyMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoJrM.Text = _languageThemeLoader?.GetResource<string>("GreetingsPremiumMembership") +
                         " " + _languageThemeLoader?.GetResource<string>("Greetings5");

            InfoJ.Text = _languageThemeLoader?.GetResource<string>("Greetings") + " " + UserName +
                         _languageThemeLoader?.GetResource<string>("Greetings2") + " " + UserCompanyMembership + " " + _languageThemeLoader?.GetResource<string>("Greetings3");

            InfoJrJ.Text = _languageThemeLoader?.GetResource<string>("GreetingsPremiumMembership") +
                           " " + _languageThemeLoader?.GetResource<string>("Greetings5");
        }

        /// <summary>
        /// Loads the signed-in user's profile with the bearer token and fills UserName, UserEmail,
        /// UserMembership and UserDomain. It then asks for the company membership and checks for
        /// game updates. It has no catch, so any failure propagates to LoginRequest.
        /// </summary>
        public void MeRequest()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + MeRoute);

            request.Accept = "application/json";
            request.Method = "GET";

            request.Headers["Authorization"] = "Bearer " + access_token;

            using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                var res = streamReader.ReadToEnd();
                // A response without data or user makes these property reads throw a
                // NullReferenceException.
                var model = JsonSerializer.Deserialize<Root>(res);
                UserName = model.data.user.name;
                UserEmail = model.data.user.email;
                UserMembership = model.data.user.membership;
                UserDomain = model.data.user.domain;

                // Only free sets the free texts here; CompanyRequest may overwrite them with
                // premium texts right after.
                if (UserMembership == "free")
                {
                    SwitchLanguageInfoFree();
                }

                CompanyRequest(UserDomain);
            }

            // CheckForUpdates runs after the response stream is closed, and only when the profile
            // was read.
            CheckForUpdates();
        }

        /// <summary>
        /// Profile fields as returned under data.user. created_at and updated_at must be in the ISO
        /// 8601 form that System.Text.Json expects for DateTime, or deserialization throws.
        /// </summary>
        public class User
        {
            public string id { get; set; } = string.Empty;
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public string name { get; set; } = string.Empty;
            public string email { get; set; } = string.Empty;
            public string role { get; set; } = string.Empty;
            public string photo { get; set; } = string.Empty;
            public string membership { get; set; } = string.Empty;
            public string nickname { get; set; } = string.Empty;
            public string domain { get; set; }  = string.Empty;
        }

        /// <summary>
        /// Middle layer of the profile response, holding the user object.
        /// </summary>
        public class Data
        {
            public User user { get; set; }
        }

        /// <summary>
        /// Profile response envelope: status plus data.user.
        /// </summary>
        public class Root
        {
            public string status { get; set; } = string.Empty;
            public Data data { get; set; }
        }

        /// <summary>
        /// Fetches the membership of the company identified by the user's domain, which is appended
        /// straight to CompanyRoute. Every exception is swallowed, leaving UserCompanyMembership at
        /// its previous value, a single space before the first success.
        /// </summary>
        public void CompanyRequest(string domain)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + CompanyRoute + domain);

            request.Accept = "application/json";
            request.Method = "GET";

            request.Headers["Authorization"] = "Bearer " + access_token;

            try
            {
                
            using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
            {
                var res = streamReader.ReadToEnd();
                var model = JsonSerializer.Deserialize<ComRoot>(res);
                UserCompanyMembership = model.data.membership;

                // Only premium changes the texts here; the free texts set by MeRequest stay for
                // any other value.
                if (UserCompanyMembership == "premium")
                {
                    SwitchLanguageInfoPremium();
                }
            }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Company data; only membership is read.
        /// </summary>
        public class ComData
        {
            public string membership { get; set; } = string.Empty;
        }

        /// <summary>
        /// Company response envelope: status plus data.membership.
        /// </summary>
        public class ComRoot
        {
            public string status { get; set; } = string.Empty;
            public ComData data { get; set; }
        }

        /// <summary>
        /// Checks connectivity with one ICMP echo to the host named below, waiting at most 1000 ms
        /// with a 32-byte zero payload, and blocks the caller meanwhile. A timeout, an unreachable
        /// host or any exception, such as a name that does not resolve, sets internet to false. The
        /// result also toggles the offline icon and label.
        /// </summary>
        public void IsConnectedToInternet()
        {
            try
            {
                Ping myPing = new Ping();
                String host = "gameserver.pelmevia.example";
                byte[] buffer = new byte[32];
                int timeout = 1000;
                PingOptions pingOptions = new PingOptions();
                PingReply reply = myPing.Send(host, timeout, buffer, pingOptions);
                internet = (reply.Status == IPStatus.Success);
            }
            catch (Exception)
            {
                internet = false;
            }

            if (!internet)
            {
                Nowifi.IsVisible = true;
                Nowificonnection.IsVisible = true;
                

            }
            else
            {
                Nowifi.IsVisible = false;
                Nowificonnection.IsVisible = false;
                
            }
        }

        /// <summary>
        /// Posts the registration form as JSON; the anonymous object's member names become the JSON
        /// keys, including passwordConfirm in camel case. On status success the register page is
        /// replaced by the email page, where the language buttons keep their Back pair.
        /// </summary>
        public void RegisterRequest(string name, string email, string password, string passwordconfirm, string LocalizationInfo)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + RegisterRoute);
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Method = "POST";
            var json = JsonSerializer.Serialize(new { email = email, password = password, name = name, passwordConfirm = passwordconfirm, lang = LocalizationInfo });

            // As in LoginRequest, the body is written outside the try.
            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                streamWriter.Write(json);
            try
            {
                var response = request.GetResponse();

                using (var streamReader = new StreamReader(response.GetResponseStream()))
                {
                    var res = streamReader.ReadToEnd();
                    var model = JsonSerializer.Deserialize<RegisterRoot>(res);
                    if (model.status == "success")
                    {
                        Registerpage.IsVisible = false;
                        EmailPage.IsVisible = true;
                    }
                }

            }
            catch
            {
                // Any failure, whatever its cause, is shown as the existing-account message.
                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("EmailAlreadyExistingAccount"),
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                    SizeToContent = SizeToContent.WidthAndHeight,
                    MinWidth = 300
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }

        }

        /// <summary>
        /// Registration response; its status decides the page switch.
        /// </summary>
        public class RegisterRoot
        {
            public string status { get; set; }
            public string message { get; set; }
        }

        /// <summary>
        /// Compares the installed version, stored as text in the version file, with the published
        /// one, and downloads the game when they differ in either direction. With no version file
        /// it runs a first install. The local parse sits outside the try, so a malformed file
        /// throws to the caller.
        /// </summary>
        void CheckForUpdates()
        {
            if (File.Exists(versionFile))
            {
                // This is the nested Version struct, not System.Version. A file reading 1.4.2
                // shows 1.4.2 on all three labels; one with two or four parts shows 0.0.0; a
                // non-numeric part makes short.Parse throw.
                Version localVersion = new Version(File.ReadAllText(versionFile));
                version.Content = localVersion.ToString();
                versionJ.Content = localVersion.ToString();
                versionM.Content = localVersion.ToString();

                try
                {
                    WebClient webClient = new WebClient();

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // Versions are compared through ToString, so 01.4.2 and 1.4.2 count as
                        // equal.
                        Version onlineVersion = new Version(webClient.DownloadString("https://pdate.pelmevia.example/Version.txt"));

                        if (onlineVersion.ToString() != localVersion.ToString())
                        {
                            // Any difference, older or newer, triggers a reinstall with the online
                            // version passed through.
                            InstallGameFiles(true, onlineVersion);
                        }
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        Version onlineVersion = new Version(webClient.DownloadString("https://pdate.pelmevia.example/mac/Version.txt"));

                        if (onlineVersion.ToString() != localVersion.ToString())
                        {
                            InstallGameFiles(true, onlineVersion);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The catch covers fetching the online version text and starting the update,
                    // and its message appends the full exception.
                    MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                    {
                        CanResize = false,
                        ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorCantGetGameFiles") + $" {ex}",
                        ShowInCenter = true,
                        WindowStartupLocation = WindowStartupLocation.CenterScreen,
                        ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                    };
                    MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
                }

            }
            else
            {
                // First install: InstallGameFiles ignores the passed version when _isUpdate is
                // false and fetches the online one itself.
                InstallGameFiles(false, Version.zero);
            }
        }

        /// <summary>
        /// Shows the progress bar, disables the waiting-page buttons and starts an asynchronous zip
        /// download to gameZip. The version is passed as user state so that the completion callback
        /// can write it. For a first install the create button is also hidden and the online
        /// version is fetched here. The method returns as soon as the download starts, and
        /// DownloadGameCompletedCallback restores the buttons.
        /// </summary>
        void InstallGameFiles(bool _isUpdate, Version _onlineVersion)
        {
            try
            {
                WebClient webClient = new WebClient();

                if (_isUpdate)
                {
                    Downloadbar.IsVisible = true;
                    Downloadpercent.IsVisible = true;
                    WaitingPageCreateButton.IsEnabled = false;
                    WaitingPageJoinButton.IsEnabled = false;
                }
                else
                {
                    Downloadbar.IsVisible = true;
                    Downloadpercent.IsVisible = true;
                    WaitingPageCreateButton.IsEnabled = false;
                    WaitingPageJoinButton.IsEnabled = false;
                    WaitingPageCreateButton.IsVisible = false;

                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        // The Windows and macOS/Linux builds publish separate version files and
                        // zips, chosen by the running platform.
                        _onlineVersion = new Version(webClient.DownloadString("https://pdate.pelmevia.example/Version.txt"));
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        _onlineVersion = new Version(webClient.DownloadString("https://pdate.pelmevia.example/mac/Version.txt"));
                    }
                }

                // Each progress event sets the bar and the label; 45 percent shows as %45.
                webClient.DownloadProgressChanged += (s, e) =>
                {
                    Downloadbar.IsVisible = true;
                    Downloadpercent.IsVisible = true;
                    Downloadbar.Value = e.ProgressPercentage;
                    Downloadpercent.Content = "%" + e.ProgressPercentage;
                };

                // The callback is attached before the download starts, so the completion event
                // cannot be missed.
                webClient.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadGameCompletedCallback);

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // _onlineVersion travels boxed as userState, and DownloadGameCompletedCallback
                    // casts it back to Version.
                    webClient.DownloadFileAsync(new Uri("https://pdate.pelmevia.example/Pelmevia.zip"), gameZip, _onlineVersion);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) || RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    webClient.DownloadFileAsync(new Uri("https://pdate.pelmevia.example/mac/Pelmevia.zip"), gameZip, _onlineVersion);
                }
            }
            catch (Exception ex)
            {
                // Only failures raised before the asynchronous part starts, such as the version
                // fetch on a first install, reach this catch; download errors surface in the
                // completion callback.
                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorCantInstallGameFiles") + $" {ex}",
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }
        }

        /// <summary>
        /// Three-part version number stored as shorts. Inside MainWindow, the name Version refers
        /// to this struct, not to System.Version.
        /// </summary>
        struct Version
        {
            short major;
            short minor;
            short subMinor;

            /// <summary>
            /// Builds a version directly from its three parts; used for the zero value.
            /// </summary>
            internal Version(short _major, short _minor, short _subMinor)
            {
                major = _major;
                minor = _minor;
                subMinor = _subMinor;
            }

            internal Version(string _version)
            {
                var _versionStrings = _version.Split('.');
                if (_versionStrings.Length != 3)
                {
                    major = 0;
                    minor = 0;
                    subMinor = 0;
                    return;
                }

                major = short.Parse(_versionStrings[0]);
                minor = short.Parse(_versionStrings[1]);
                subMinor = short.Parse(_versionStrings[2]);

            }

            /// <summary>
            /// Compares major, then minor, then subMinor, and returns true at the first difference;
            /// 1.2.3 against 1.3.0 stops at minor.
            /// </summary>
            internal bool IsDifferentThan(Version _otherVersion)
            {
                if (major != _otherVersion.major)
                {
                    return true;
                }
                else
                {
                    if (minor != _otherVersion.minor)
                    {
                        return true;
                    }
                    else
                    {
                        if (subMinor != _otherVersion.subMinor)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
            }

            /// <summary>
            /// Formats as major.minor.subMinor without padding, so 1.04.2 parsed becomes 1.4.2.
            /// </summary>
            public override string ToString()
            {
                return $"{major}.{minor}.{subMinor}";
            }

            /// <summary>
            /// 0.0.0, the same value the string constructor yields for text without exactly three
            /// parts.
            /// </summary>
            internal static Version zero = new Version(0, 0, 0);
        }

        /// <summary>
        /// On Windows, registers the scheme under the current user's Classes key so that opening a
        /// link with that scheme runs launcherExe with the link as its quoted first argument, which
        /// the constructor reads back as args[1]. Other platforms write nothing. CreateSubKey opens
        /// the key if it already exists, so rerunning overwrites the same values.
        /// </summary>
        void RegisterUriScheme()
        {
            // The constructor set the current directory to the application's base directory, so
            // launcherExe points next to the running launcher.
            rootPath = Directory.GetCurrentDirectory();
            launcherExe = Path.Combine(rootPath, "RenbeDor.exe");

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Classes\" + UriScheme))
                {
                    // An empty value name sets the key's default value. The URL Protocol value,
                    // even when empty, marks the key as a URL scheme handler.
                    key.SetValue("", "URL:" + FriendlyName);
                    key.SetValue("URL Protocol", "");

                    // The suffix ,1 selects the icon at index 1 inside the executable.
                    using (RegistryKey defaultIcon = key.CreateSubKey("DefaultIcon"))
                        defaultIcon.SetValue("", launcherExe + ",1");

                    using (RegistryKey shellKey = key.CreateSubKey(@"shell\open\command"))
                    {
                        // The shell replaces %1 with the opened link; the quotes keep a link with
                        // spaces as one argument.
                        shellKey.SetValue("", "\"" + launcherExe + "\" \"%1\"");
                    }
                }
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {

            }
        }

        /// <summary>
        /// Runs when the zip download ends, successfully or not. It first restores the waiting-page
        /// buttons, then unpacks the zip over the game folder, overwriting existing files, deletes
        /// the zip, and only then writes the new version text. Any failure skips the version write,
        /// so the version file keeps its old value and the next CheckForUpdates sees a mismatch
        /// again.
        /// </summary>
        private void DownloadGameCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            Downloadbar.IsVisible = false;
            Downloadpercent.IsVisible = false;
            WaitingPageCreateButton.IsEnabled = true;
            WaitingPageJoinButton.IsEnabled = true;
            WaitingPageCreateButton.IsVisible = true;

            try
            {
                // UserState is the Version passed to DownloadFileAsync, and ToString gives the
                // major.minor.subMinor text stored in the file.
                string _onlineVersion = ((Version)e.UserState).ToString();

                ZipFile.ExtractToDirectory(gameZip, gamePath, true);
                File.Delete(gameZip);
                File.WriteAllText(versionFile, _onlineVersion);
                // Only the waiting-page label is updated here; the meeting and join labels keep
                // their earlier text until CheckForUpdates runs again.
                version.Content = _onlineVersion;
            }
            catch (Exception ex)
            {
                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorCantDownloadGameFiles") + $" {ex}",
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }
        }

        /// <summary>
        /// Creates a meeting with the given title, a fixed password and a fixed presentation name.
        /// On status success it sets meetinglink to the scheme prefix, a slash, the id and a pwd
        /// query holding the returned password, and sets meetingid to the bare id; otherwise both
        /// fields keep their values.
        /// </summary>
        public void CreateNewMeetingRequest(string title)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + MeetingRoute);
            request.ContentType = "application/json";
            request.Accept = "application/json";
            request.Method = "POST";

            request.Headers["Authorization"] = "Bearer " + access_token;

            var json = JsonSerializer.Serialize(new { title = title, password = "password", presentation = "pdf.pdf" });

            using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                streamWriter.Write(json);

            try
            {
                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    var res = streamReader.ReadToEnd();
                    var model = JsonSerializer.Deserialize<NewmRoot>(res);
                    if (model.status == "success")
                    {
                        meetinglink = pelmeviaLinkPrefix + "/" + model.data.meeting.id + "?pwd=" + model.data.meeting.password;
                        meetingid = model.data.meeting.id;
                    }
                }
            }
            catch
            {
                // Any failure, including one while reading the response, shows the create-meeting
                // error, and the caller then sees meetinglink unchanged.
                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorCantCreateMeeting"),
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }
        }

        /// <summary>
        /// Profile shape nested in a meeting response.
        /// </summary>
        public class NewmUser
        {
            public string id { get; set; } = string.Empty;
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public string name { get; set; } = string.Empty;
            public string email { get; set; } = string.Empty;
            public string role { get; set; } = string.Empty;
            public string photo { get; set; } = string.Empty;
            public string membership { get; set; } = string.Empty;
            public string nickname { get; set; } = string.Empty;
        }

        /// <summary>
        /// Meeting returned on creation; id and password build the link. Its user property uses the
        /// User profile type.
        /// </summary>
        public class NewmMeeting
        {
            public string id { get; set; } = string.Empty;
            public string presentation { get; set; } = string.Empty;
            public string password { get; set; } = string.Empty;
            public string title { get; set; } = string.Empty;
            public string userId { get; set; } = string.Empty;

            public User user { get; set; }
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }

        /// <summary>
        /// Middle layer of the create response, holding the meeting.
        /// </summary>
        public class NewmData
        {
            public NewmMeeting meeting { get; set; }
        }

        /// <summary>
        /// Create response envelope: status plus data.meeting.
        /// </summary>
        public class NewmRoot
        {
            public string status { get; set; } = string.Empty;
            public NewmData data { get; set; }
        }

        /// <summary>
        /// Looks up a meeting by appending meetingid directly to MeetingRoute, so the id must carry
        /// its leading slash, as the 37-character slices do. A readable response clears
        /// meetingid_invalid and shows the title if there is one. Any exception, including a
        /// missing data or meeting object, sets meetingid_invalid and shows the invalid-link
        /// message.
        /// </summary>
        public void MeetingRequest(string meetingid)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(ApiAddress + MeetingRoute + meetingid);
           
            request.Accept = "application/json";
            request.Method = "GET";

            request.Headers["Authorization"] = "Bearer " + access_token;
            try
            {
                using (var streamReader = new StreamReader(request.GetResponse().GetResponseStream()))
                {
                    var res = streamReader.ReadToEnd();
                    var model = JsonSerializer.Deserialize<mRoot>(res);
                    // A missing title key leaves the empty-string default, which passes this check
                    // and clears MeetingTitle; only an explicit JSON null keeps the previous
                    // title.
                    if (model.data.meeting.title != null)
                    {
                        MeetingTitle = model.data.meeting.title;
                        ShowMeetingTitle(MeetingTitle);
                    }
                }

                // Set only after the body was read without error.
                meetingid_invalid = false;
            }
            catch
            {
                meetingid_invalid = true;

                MessageBoxStandardParams messageBoxParams = new MessageBoxStandardParams
                {
                    CanResize = false,
                    ContentMessage = _languageThemeLoader?.GetResource<string>("ErrorInvalidMeetingLink"),
                    ShowInCenter = true,
                    WindowStartupLocation = WindowStartupLocation.CenterScreen,
                    ContentTitle = _languageThemeLoader?.GetResource<string>("Error"),
                };
                MessageBoxManager.GetMessageBoxStandard(messageBoxParams).ShowWindowAsync();
            }

        }

        /// <summary>
        /// Writes the localized prefix and the given title to the meeting and join page labels. The
        /// guard reads the MeetingTitle field, not the parameter, so the call only changes the
        /// labels once some meeting title has been stored.
        /// </summary>
        void ShowMeetingTitle(string meetingTitle)
        {
            if (MeetingTitle != null && MeetingTitle != "")
            {
                MeetingTitleM.Text = _languageThemeLoader?.GetResource<string>("Meetingid") + " " + meetingTitle;
                MeetingTitleJ.Text = _languageThemeLoader?.GetResource<string>("Meetingid") + " " + meetingTitle;
            }
        }

        /// <summary>
        /// Profile shape for the meeting lookup response.
        /// </summary>
        public class mUser
        {
            public string id { get; set; } = string.Empty;
            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
            public string name { get; set; } = string.Empty;
            public string email { get; set; } = string.Empty;
            public string role { get; set; } = string.Empty;
            public string photo { get; set; } = string.Empty;
            public string membership { get; set; } = string.Empty;
            public string nickname { get; set; } = string.Empty;
        }

        /// <summary>
        /// Meeting returned by the lookup; only title is read.
        /// </summary>
        public class mMeeting
        {
            public string id { get; set; } = string.Empty;
            public string presentation { get; set; } = string.Empty;
            public string password { get; set; } = string.Empty;
            public string title { get; set; } = string.Empty;
            public string userId { get; set; } = string.Empty;

            public DateTime created_at { get; set; }
            public DateTime updated_at { get; set; }
        }

        /// <summary>
        /// Middle layer of the lookup response, holding the meeting.
        /// </summary>
        public class mData
        {
            public mMeeting meeting { get; set; }
        }

        /// <summary>
        /// Lookup response envelope: status plus data.meeting.
        /// </summary>
        public class mRoot
        {
            public string status { get; set; } = string.Empty;
            public mData data { get; set; }
        }
    }
}
