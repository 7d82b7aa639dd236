namespace Mailroom.Core.Helpers
{
    /// <summary>
    /// The state of an item being edited: 0 while it is being added, 1 while viewed, 2 while
    /// edited.
    /// </summary>
    public static class ModelState
    {
        public const short New = 0;
        public const short View = 1;
        public const short Edit = 2;
    }
}
