using System;

using ALDENO.Types;

namespace ALDENO.Configuration
{
    /// <summary>Settings of the bot.
    /// Appsettings key "AldenoConfiguration"; the static members are fixed and not bound.</summary>
    public class AldenoConfiguration
    {
        /// <summary>Language of texts when neither the player nor the chat has one.</summary>
        public static string LanguageCode { get; set; } = "en";

        /// <summary>Longest text Telegram accepts in one message.</summary>
        public static int MaxMessageLength { get; set; } = 4096;

        /// <summary>Qualification points (confirmed games) after which a hand is qualified.</summary>
        public static int EloQualificationPoints { get; set; } = 10;

        /// <summary>Elo factor used for every game of a qualifying event.</summary>
        public static int EloQualificationCoefficient { get; set; } = 40;

        /// <summary>RTTF rating gap above which a win moves neither rating.</summary>
        public static int RttfPlayersDifference { get; set; } = 100;

        /// <summary>Rating a new game is recorded in when the message does not say.</summary>
        public HandType DefaultRatingType { get; set; } = HandType.Main;

        /// <summary>Divider applied to the number of wins when a top is ranked by wins.</summary>
        public int WinsDivider { get; set; } = 1;

        /// <summary>How long a game waits for confirmation before it is confirmed or dropped.</summary>
        public TimeSpan ConfirmTimeout { get; set; } = TimeSpan.FromDays(2);

        /// <summary>Time between two reminders about an unconfirmed game.</summary>
        public TimeSpan ConfirmReminderInterval { get; set; } = TimeSpan.FromHours(12);

        /// <summary>Shortest time between two checks of a player's Telegram avatar.</summary>
        public TimeSpan AvatarUpdateInterval { get; set; } = TimeSpan.FromDays(7);

        /// <summary>Shortest time between two refreshes of a chat's data.</summary>
        public TimeSpan ChatUpdateInterval { get; set; } = TimeSpan.FromDays(1);

        /// <summary>Age after which an RTTF tournament is too old to import, and an unfinished one
        /// is no longer re-imported.</summary>
        public TimeSpan TournamentImportTimeout { get; set; } = TimeSpan.FromDays(30);

        /// <summary>Days without games after which a hand loses its qualification.</summary>
        public int InactiveQualificationDays { get; set; } = 180;

        /// <summary>Days without games after which a player is warned about losing the qualification.</summary>
        public int InactiveQualificationWarningDays { get; set; } = 150;

        /// <summary>Qualification points an inactive hand is set back to.</summary>
        public int InactiveQualificationPoints { get; set; } = 5;

        /// <summary>Minutes an open dialog waits for an answer.</summary>
        public int DialogTimeout { get; set; } = 10;

        /// <summary>Radius in metres within which places count as the same location.</summary>
        public int GeoSearchPrecisionInMeters { get; set; } = 50000;

        /// <summary>Number of players in a top shown in a group chat.</summary>
        public int TopLimitInChat { get; set; } = 20;

        /// <summary>Number of chats in a list of chats.</summary>
        public int TopLimitChats { get; set; } = 10;

        /// <summary>Number of players on one page of a top in a private chat.</summary>
        public int TopLimitInPM { get; set; } = 20;

        /// <summary>Days after which a game can no longer be reverted.</summary>
        public int RevertTimeoutDays { get; set; } = 30;

        /// <summary>Most games one message may record.</summary>
        public int MaxGamesPerMessage { get; set; } = 10;

        /// <summary>Elo rating of a new hand.</summary>
        public int StartRatingElo { get; set; } = 1000;

        /// <summary>Days after the start during which a tournament may still be edited.</summary>
        public int TournamentEditTimeoutDays { get; set; } = 7;

        /// <summary>Telegram id of the bot's super admin.</summary>
        public long SuperAdmin { get; set; }

        /// <summary>Language of the messages sent to the super admin.</summary>
        public string SuperAdminLanguageCode { get; set; } = "en";

        /// <summary>Address of the web app.</summary>
        public string WebAppUrl { get; set; } = "http://127.0.0.1:5000";

        /// <summary>Key that signs e-mail preference links; empty turns them off.</summary>
        public string? EmailPreferencesKey { get; set; }

        /// <summary>Interval of the top shown in a group chat by default.</summary>
        public TopInterval TopIntervalInChat { get; set; } = TopInterval.Full;

        /// <summary>Whether answers may be sent as ephemeral messages.</summary>
        public bool EphemeralEnabled { get; set; }

        /// <summary>Page of a tournament in the web app.</summary>
        public string TournamentPageUrl(int tournamentId) =>
            $"{WebAppUrl.TrimEnd('/')}/tournaments/{tournamentId}";

        /// <summary>Short link to a tournament's page.</summary>
        public string TournamentShortUrl(int tournamentId) =>
            $"{WebAppUrl.TrimEnd('/')}/t/{tournamentId}";
    }
}
