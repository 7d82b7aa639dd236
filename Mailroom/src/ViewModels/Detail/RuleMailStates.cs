namespace Mailroom.ViewModels.Detail
{
    /// <summary>
    /// Whether a suggested tag is chosen (1) or not (0).
    /// </summary>
    public enum RuleMailStates
    {
        RuleMailInactive = 0,
        RuleMailActive = 1
    }
}
