namespace MacLauncher
{
    internal enum ButtonClicks
    {
        login,
        register,
        submit,
        back,
        logout,
        newmeeting,
        newmeetingstart,
        startM,
        joinmeeting,
        joinmeetingstart,
        language,
        share,
        forgotpassword,
        copylink,
        custom
    }
}
