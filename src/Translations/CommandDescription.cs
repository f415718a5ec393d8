/*
 * Serves the command descriptions and the bot's name and descriptions as localized strings from
 * the embedded resource set "ALDENO.Translations.CommandDescription". Every property reads its own
 * key through one lazily created ResourceManager and passes the shared static Culture, so setting
 * Culture once changes the language of all later lookups. While Culture is null, each lookup uses
 * the calling thread's CurrentUICulture. No call order is needed, because the first property read
 * creates the manager.
 */
namespace ALDENO.Translations {
    using System.Globalization;
    using System.Resources;


    /// <summary>
    ///   A strongly-typed resource class for the bot's command descriptions, name and descriptions
    ///   that are published to Telegram.
    /// </summary>
    public static class CommandDescription {

        /// <summary>
        /// Holds the shared ResourceManager. It stays null until the ResourceManager getter first runs.
        /// </summary>
        private static ResourceManager s_resourceManager;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static ResourceManager ResourceManager {
            get {
                // The ??= pattern builds the manager on first access and returns the cached one
                // afterwards. Two threads arriving together may each build one, and the later
                // assignment is kept; both read the same embedded resources.
                return s_resourceManager ?? (s_resourceManager = new ResourceManager("ALDENO.Translations.CommandDescription", typeof(CommandDescription).Assembly));
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public static CultureInfo Culture {get; set;}

        /// <summary>
        /// Each getter uses its property name as the key. GetString returns null when the key is in
        /// neither the requested culture nor its fallbacks, so a missing translation surfaces as
        /// null rather than an exception.
        /// </summary>
        public static string new_description {
            get {
                return ResourceManager.GetString("new_description", Culture);
            }
        }

        public static string top_description {
            get {
                return ResourceManager.GetString("top_description", Culture);
            }
        }

        public static string top_description_private {
            get {
                return ResourceManager.GetString("top_description_private", Culture);
            }
        }

        public static string whois_description {
            get {
                return ResourceManager.GetString("whois_description", Culture);
            }
        }

        public static string help_description {
            get {
                return ResourceManager.GetString("help_description", Culture);
            }
        }

        public static string faq_description {
            get {
                return ResourceManager.GetString("faq_description", Culture);
            }
        }

        public static string import_description {
            get {
                return ResourceManager.GetString("import_description", Culture);
            }
        }

        public static string revert_description {
            get {
                return ResourceManager.GetString("revert_description", Culture);
            }
        }

        public static string settings_description {
            get {
                return ResourceManager.GetString("settings_description", Culture);
            }
        }

        public static string myinfo_description {
            get {
                return ResourceManager.GetString("myinfo_description", Culture);
            }
        }

        public static string location_description {
            get {
                return ResourceManager.GetString("location_description", Culture);
            }
        }

        public static string commands_description {
            get {
                return ResourceManager.GetString("commands_description", Culture);
            }
        }

        /// <summary>
        /// Lookups are case-sensitive here, so a key such as "Status_description" must keep this
        /// exact capitalisation in every resource file, unlike the lower-case keys above it.
        /// </summary>
        public static string Status_description {
            get {
                return ResourceManager.GetString("Status_description", Culture);
            }
        }

        public static string ForceConfirm_description {
            get {
                return ResourceManager.GetString("ForceConfirm_description", Culture);
            }
        }

        public static string Merge_description {
            get {
                return ResourceManager.GetString("Merge_description", Culture);
            }
        }

        public static string AddChat_description {
            get {
                return ResourceManager.GetString("AddChat_description", Culture);
            }
        }

        public static string RefreshCommands_description {
            get {
                return ResourceManager.GetString("RefreshCommands_description", Culture);
            }
        }

        public static string MigrateTags_description {
            get {
                return ResourceManager.GetString("MigrateTags_description", Culture);
            }
        }

        public static string broadcast_description {
            get {
                return ResourceManager.GetString("broadcast_description", Culture);
            }
        }

        public static string RemoveKeyboard_description {
            get {
                return ResourceManager.GetString("RemoveKeyboard_description", Culture);
            }
        }

        /// <summary>
        /// For example, with Culture set to "ru", a key absent from the Russian resources falls
        /// back to the neutral resource value. Because Culture is static, a change made for one
        /// user's request also affects lookups running at the same time.
        /// </summary>
        public static string Bot_Name {
            get {
                return ResourceManager.GetString("Bot_Name", Culture);
            }
        }

        /// <summary>
        /// The culture and fallback rules that apply to the command descriptions apply here as
        /// well.
        /// </summary>
        public static string Bot_Description {
            get {
                return ResourceManager.GetString("Bot_Description", Culture);
            }
        }

        /// <summary>
        /// The key is spelled "Bot_Short_description", with a lower-case d, and the resource entry
        /// must match that spelling exactly.
        /// </summary>
        public static string Bot_Short_description {
            get {
                return ResourceManager.GetString("Bot_Short_description", Culture);
            }
        }
    }
}
