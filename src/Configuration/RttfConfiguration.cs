using System;

namespace ALDENO.Configuration
{
    /// <summary>Settings of the RTTF website client.
    /// Appsettings key "RTTF".</summary>
    public class RttfConfiguration
    {
        /// <summary>Whether requests go through the proxy; switched by the proxy check, not bound.</summary>
        public static bool UseProxy { get; set; }

        /// <summary>Address of the RTTF website.</summary>
        public string BaseAddress { get; set; } = "http://127.0.0.1:8082/";

        /// <summary>The bot's login on the RTTF website.</summary>
        public string Login { get; set; } = string.Empty;

        /// <summary>The bot's password on the RTTF website.</summary>
        public string Password { get; set; } = string.Empty;

        /// <summary>Proxy used while the website is unreachable directly.</summary>
        public ProxyConfiguration? Proxy { get; set; }

        /// <summary>Timeout of one request.</summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>A proxy server and its credentials.</summary>
        public class ProxyConfiguration
        {
            /// <summary>Proxy address.</summary>
            public string Address { get; set; } = string.Empty;

            /// <summary>Proxy login.</summary>
            public string? Username { get; set; }

            /// <summary>Proxy password.</summary>
            public string? Password { get; set; }
        }
    }
}
