/*
 * Holds the host's configuration for code that is not handed one. The host sets Configuration at
 * start-up; GetConfigValue reads one key from it.
 */
using Microsoft.Extensions.Configuration;

namespace WelbeRex.Core.Infrastructure.Domain.Helpers
{
    public static class ConfigurationHelper
    {
        public static IConfiguration Configuration { get; set; }

        public static string GetConfigValue(string key)
        {
            return Configuration[key];
        }
    }
}
