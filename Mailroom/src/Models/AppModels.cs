namespace Mailroom.Models
{
    /// <summary>
    /// The colour themes; each member but Default is named as its theme dictionary names itself.
    /// </summary>
    public enum AppTheme
    {
        Default,
        DarkBlue,
        TalmelorBlue,
        TalmelorPurple,
        TalmelorTeal
    }

    /// <summary>
    /// The languages of the texts, by culture name.
    /// </summary>
    public enum AppLanguage
    {
        English,
        Portuguese
    }
}
