using Microsoft.Extensions.DependencyInjection;

namespace Mailroom
{
    /// <summary>
    /// The host's services, for the classes that are not built by dependency injection. App sets
    /// Provider at start.
    /// </summary>
    public static class ServiceProvider
    {
        public static System.IServiceProvider Provider { get; set; }

        public static T GetService<T>()
        {
            return Provider.GetService<T>();
        }
    }
}
