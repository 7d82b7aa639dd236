using System;

namespace Mailroom.Core.Services
{
    // Enum to represent the current activity in a more readable form.
    public enum Status
    {
        Idle,
        Working,
        Paused
    };
}
