/*
 * Settings holder with one string property per value: file and folder names, an identity client id
 * with its cache file and folder, and a privacy statement text.
 */
namespace Mailroom.Models
{
    public class AppConfig
    {
        public string UserFileName { get; set; }
        public string IdentityClientId { get; set; }
        public string IdentityCacheFileName { get; set; }
        public string IdentityCacheDirectoryName { get; set; }
        public string ConfigurationsFolder { get; set; }
        public string AppPropertiesFileName { get; set; }
        public string PrivacyStatement { get; set; }
    }
}
