using System;

using ALDENO.Types;

namespace ALDENO.Configuration
{
    /// <summary>Options behind the place search.
    /// Appsettings key "Places".</summary>
    public class PlacesConfiguration
    {
        /// <summary>Appsettings section this class binds.</summary>
        public const string SectionName = "Places";

        /// <summary>Base URL of the Nominatim instance. Defaults to the public OpenStreetMap
        /// one.</summary>
        public string NominatimUrl { get; init; } = "https://nominatim.openstreetmap.org";

        /// <summary>User-Agent sent to Nominatim.</summary>
        public string NominatimUserAgent { get; init; } = "ALDENO venue import (+https://aldeno.example)";

        /// <summary>Milliseconds between two Nominatim requests – the public instance allows
        /// one request per second.</summary>
        public int NominatimMinIntervalMs { get; init; } = 1100;

        /// <summary>How long a caller may wait for its turn on the Nominatim pacing slot before the
        /// request is refused, in milliseconds.</summary>
        public int NominatimMaxQueueWaitMs { get; init; } = 5000;

        /// <summary>Server-side HTTP timeout towards an upstream, seconds.</summary>
        public int RequestTimeoutSeconds { get; init; } = 10;

        /// <summary>Server-side cache of place searches, minutes.</summary>
        public int CacheMinutes { get; init; } = 60;

        /// <summary>Map providers whose venues the server does not fetch itself.</summary>
        public MapProvider[] ServerFetchDisabled { get; init; } = [];

        /// <summary>Consecutive failures of an upstream before the admins are alerted.</summary>
        public int FailuresBeforeAlert { get; init; } = 2;

        /// <summary>Minutes between two pings for the same upstream outage.</summary>
        public int AlertCooldownMinutes { get; init; } = 360;

        /// <summary><see cref="RequestTimeoutSeconds"/> clamped to 1–300 seconds.</summary>
        public TimeSpan RequestTimeout => TimeSpan.FromSeconds(Math.Clamp(RequestTimeoutSeconds, 1, 300));
    }
}
