// Stand-in for the Xam.Plugin.ExternalMaps package, which is not served here: there is no
// maps app on this machine, so the address it would open is written to stdout.
using System;
using System.Threading.Tasks;
using Plugin.ExternalMaps.Abstractions;

namespace Plugin.ExternalMaps
{
    public static class CrossExternalMaps
    {
        public static ExternalMaps Current { get; } = new ExternalMaps();
    }

    public class ExternalMaps
    {
        public Task<bool> NavigateTo(string name, string street, string city, string state, string zip, string country, string countryCode, NavigationType navigationType)
        {
            Console.WriteLine("Maps: {0}, {1}, {2}, {3} {4}, {5}", name, street, city, state, zip, country);
            return Task.FromResult(true);
        }
    }
}

namespace Plugin.ExternalMaps.Abstractions
{
    public enum NavigationType
    {
        Default
    }
}
