using System;

namespace Mailroom.Attributes
{
    /// <summary>
    /// Marks a property that must not be empty when the view model is validated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class stringRequiredAttribute : Attribute
    {
    }

    /// <summary>
    /// Marks a tag whose name must not already be in use when the view model is validated.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class TagRequiredAttribute : Attribute
    {
    }
}
