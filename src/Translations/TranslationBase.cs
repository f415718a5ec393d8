/*
 * Gives named, culture-aware access to localized strings. Each public string property passes one
 * fixed key, plus this instance's CultureInfo, to a single ResourceManager. The manager is static
 * and built on first use, so all instances share one loader and its cached resource sets, while
 * each instance keeps its own culture. Two objects set to different cultures can therefore read
 * the same key in different languages. Nothing caches the returned strings, so a change to
 * CultureInfo shows on the next property read. A key missing from the chosen culture falls back
 * through its parent cultures to the neutral table, and GetString returns null if no table has it.
 */
namespace ALDENO.Translations {
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    

    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    public class TranslationBase {
        
        /// <summary>
        /// Shared by every instance and every property of this class. It is null until
        /// ResourceManager is first read, then holds the manager built there; no other member
        /// assigns it, because it is private and only the getter writes to it.
        /// </summary>
        private static System.Resources.ResourceManager s_resourceManager;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static System.Resources.ResourceManager ResourceManager {
            // The ?? operator returns the stored manager once it exists. On the first call, the
            // right-hand side both constructs the manager and stores it in the same expression, so
            // later reads skip construction and reuse the resource sets the manager has already
            // loaded.
            get {
                // The base name has to equal the namespace-qualified name under which the neutral
                // resources are embedded in this class's assembly. Culture tables are then found
                // through that assembly's satellite lookup by culture name. The constructor itself
                // loads nothing, so a wrong base name only shows up later, as a
                // MissingManifestResourceException from the first GetString call that finds no
                // usable resource set.
                return s_resourceManager ?? (s_resourceManager = new ResourceManager("ALDENO.Translations.TranslationBase", typeof(TranslationBase).Assembly));
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        public CultureInfo CultureInfo {get; set;}
        
        /// <summary>
        /// The property name and the key match exactly here, lowercase included. The lookup uses
        /// the string literal, not the property name, so renaming this property leaves the fetched
        /// entry unchanged, while editing the literal changes which table entry is read.
        /// </summary>
        public string and {
            get {
                // When CultureInfo is null, GetString uses the calling thread's CurrentUICulture.
                // With CurrentUICulture set to pl-PL, for example, the lookup tries pl-PL, then
                // pl, then the neutral table, and one instance can give different languages on
                // threads with different UI cultures.
                return ResourceManager.GetString("and", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three Bot name keys: Chess, Tennis and TT. The keys keep their spaces, while
        /// the property names use underscores in their place, since identifiers cannot contain
        /// spaces.
        /// </summary>
        public string Bot_name_Chess {
            get {
                // Key matching is case-sensitive, because ResourceManager.IgnoreCase is false by
                // default and this class never sets it. A table entry spelled Bot Name Chess would
                // therefore not be found by this literal.
                return ResourceManager.GetString("Bot name Chess", CultureInfo);
            }
        }
        
        /// <summary>
        /// When neither the selected culture, its parents nor the neutral table defines this key,
        /// GetString returns null instead of throwing, so a caller reading this property can
        /// receive null.
        /// </summary>
        public string Bot_name_Tennis {
            get {
                return ResourceManager.GetString("Bot name Tennis", CultureInfo);
            }
        }
        
        /// <summary>
        /// The abbreviation is used as written in both the property and the key, so the table must
        /// hold an entry named exactly Bot name TT; an entry with the game name spelled out would
        /// not match.
        /// </summary>
        public string Bot_name_TT {
            get {
                return ResourceManager.GetString("Bot name TT", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Broadcast keys. A fifth one, Broadcast finished, is declared near the end
        /// of the class rather than here, so a search by prefix is needed to see the whole group.
        /// </summary>
        public string Broadcast_ask_confirmation {
            get {
                return ResourceManager.GetString("Broadcast ask confirmation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Every string property has a getter only. Changing what one of them returns means
        /// changing CultureInfo or the resource tables; the property itself cannot be assigned.
        /// </summary>
        public string Broadcast_ask_message {
            get {
                return ResourceManager.GetString("Broadcast ask message", CultureInfo);
            }
        }
        
        /// <summary>
        /// Fallback works key by key. If the current culture's table has Broadcast ask message but
        /// lacks this key, the two reads can come back in different languages, one from the culture
        /// table and one from the neutral table.
        /// </summary>
        public string Broadcast_reject {
            get {
                return ResourceManager.GetString("Broadcast reject", CultureInfo);
            }
        }
        
        /// <summary>
        /// Each read repeats the GetString call. The manager caches resource sets, not this
        /// property's result, so the cost of a read is a dictionary lookup in the cached set for
        /// the current culture.
        /// </summary>
        public string Broadcast_sample_message {
            get {
                return ResourceManager.GetString("Broadcast sample message", CultureInfo);
            }
        }
        
        /// <summary>
        /// The Button keys are written without spaces, so key and property name coincide exactly
        /// here. Most other groups use spaced keys, so a new entry has to follow the style of its
        /// own group for the literal to match.
        /// </summary>
        public string ButtonCancel {
            get {
                return ResourceManager.GetString("ButtonCancel", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired with ButtonConfirmAll below. The single and bulk variants are separate keys and
        /// are translated and looked up separately.
        /// </summary>
        public string ButtonConfirm {
            get {
                return ResourceManager.GetString("ButtonConfirm", CultureInfo);
            }
        }
        
        /// <summary>
        /// Bulk counterpart of ButtonConfirm. It is read independently, so a culture can translate
        /// one of the pair and fall back to neutral text for the other.
        /// </summary>
        public string ButtonConfirmAll {
            get {
                return ResourceManager.GetString("ButtonConfirmAll", CultureInfo);
            }
        }
        
        /// <summary>
        /// Mirrors ButtonConfirm for discarding. The key has no spaces, unlike the spaced Discard
        /// group further down, whose keys start with the separate word Discard.
        /// </summary>
        public string ButtonDiscard {
            get {
                return ResourceManager.GetString("ButtonDiscard", CultureInfo);
            }
        }
        
        /// <summary>
        /// Bulk counterpart of ButtonDiscard, in the same no-space key style as ButtonConfirmAll.
        /// </summary>
        public string ButtonDiscardAll {
            get {
                return ResourceManager.GetString("ButtonDiscardAll", CultureInfo);
            }
        }
        
        /// <summary>
        /// Only login-related Button key. Login message and Login success message are spaced keys
        /// under their own prefix further down.
        /// </summary>
        public string ButtonLogin {
            get {
                return ResourceManager.GetString("ButtonLogin", CultureInfo);
            }
        }
        
        /// <summary>
        /// ButtonNo and ButtonYes are two independent lookups, so each culture table needs both
        /// entries to avoid a mixed-language pair.
        /// </summary>
        public string ButtonNo {
            get {
                return ResourceManager.GetString("ButtonNo", CultureInfo);
            }
        }
        
        /// <summary>
        /// Same no-space key convention as the other Button entries; the literal ButtonYes is the
        /// exact table name.
        /// </summary>
        public string ButtonYes {
            get {
                return ResourceManager.GetString("ButtonYes", CultureInfo);
            }
        }
        
        /// <summary>
        /// The property name replaces both the apostrophe and the spaces of the key with
        /// underscores, so the name alone does not show the exact key text.
        /// </summary>
        public string Can_t_play_with_yourself {
            get {
                // Inside a regular C# string literal, \' is just an apostrophe, so the key looked
                // up is Can't play with yourself. A table entry using a typographic apostrophe
                // would not match.
                return ResourceManager.GetString("Can\'t play with yourself", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase singular key. The plural chats is a separate entry further down, and the two
        /// resolve independently.
        /// </summary>
        public string chat {
            get {
                return ResourceManager.GetString("chat", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired with Chat removed report below. Both keys follow the pattern Chat &lt;verb&gt;
        /// report and are separate lookups.
        /// </summary>
        public string Chat_added_report {
            get {
                return ResourceManager.GetString("Chat added report", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Chat bot keys. Chat bot linked, Chat bot linked with TOPIC_CLOSED and this
        /// group are all distinct entries, and Chat bot linked is declared near the end of the
        /// class.
        /// </summary>
        public string Chat_bot_already_linked {
            get {
                return ResourceManager.GetString("Chat bot already linked", CultureInfo);
            }
        }
        
        /// <summary>
        /// Distinct from the shorter key Chat bot linked near the end of the class. The two
        /// literals differ, so they are separate table entries with separate translations.
        /// </summary>
        public string Chat_bot_successfully_linked {
            get {
                return ResourceManager.GetString("Chat bot successfully linked", CultureInfo);
            }
        }

        /// <summary>
        /// Declared after Chat bot successfully linked, with an extra trailing word on the same
        /// prefix. Any table lacking it falls back to the neutral entry under the usual per-key
        /// rule.
        /// </summary>
        public string Chat_bot_linked_permissions_warning {
            get {
                return ResourceManager.GetString("Chat bot linked permissions warning", CultureInfo);
            }
        }
        
        /// <summary>
        /// Counterpart of Chat added report; same key shape with removed in place of added.
        /// </summary>
        public string Chat_removed_report {
            get {
                return ResourceManager.GetString("Chat removed report", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural form of chat, stored under its own lowercase key. Selecting between chat and
        /// chats is up to the caller; this class only fetches each one.
        /// </summary>
        public string chats {
            get {
                return ResourceManager.GetString("chats", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of seven Confirmation keys. Some add a second capitalized word after the prefix
        /// (Match, No, Wrong), and those capitals are part of the literal and must match the table.
        /// </summary>
        public string Confirmation_accepted {
            get {
                return ResourceManager.GetString("Confirmation accepted", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key starts Confirmation already, lowercase after the prefix, unlike Confirmation
        /// Match not found. Case-sensitive lookup means each word's case has to match exactly.
        /// </summary>
        public string Confirmation_already_confirmed {
            get {
                return ResourceManager.GetString("Confirmation already confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plain two-word key under the Confirmation prefix, with an independent per-key fallback
        /// like every other entry.
        /// </summary>
        public string Confirmation_expired {
            get {
                return ResourceManager.GetString("Confirmation expired", CultureInfo);
            }
        }
        
        /// <summary>
        /// The capital M in Match belongs to the key Confirmation Match not confirmed. It is shared
        /// with Confirmation Match not found below but with no other Confirmation key.
        /// </summary>
        public string Confirmation_Match_not_confirmed {
            get {
                return ResourceManager.GetString("Confirmation Match not confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Shares the Confirmation Match prefix with the entry above. Both are looked up by their
        /// full literal, not by prefix.
        /// </summary>
        public string Confirmation_Match_not_found {
            get {
                return ResourceManager.GetString("Confirmation Match not found", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key Confirmation No unconfirmed games has a capital N after the prefix, and the
        /// property name copies it as Confirmation_No_unconfirmed_games.
        /// </summary>
        public string Confirmation_No_unconfirmed_games {
            get {
                return ResourceManager.GetString("Confirmation No unconfirmed games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Last of the Confirmation group; Wrong is capitalized in both the key and the property
        /// name.
        /// </summary>
        public string Confirmation_Wrong_user_to_confirm {
            get {
                return ResourceManager.GetString("Confirmation Wrong user to confirm", CultureInfo);
            }
        }
        
        /// <summary>
        /// A standalone two-word key with no group prefix; it is fetched like every other entry,
        /// with the instance's CultureInfo.
        /// </summary>
        public string Contact_support {
            get {
                return ResourceManager.GetString("Contact support", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key spells Weak Hand as two words. Other keys use the single word WeakHand (Inactive
        /// notification WeakHand) or lowercase weak hand (Label weak hand), and because matching is
        /// case- and space-sensitive, each literal must be kept exactly as written.
        /// </summary>
        public string Decoration_Weak_Hand_link {
            get {
                return ResourceManager.GetString("Decoration Weak Hand link", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Dialog keys. Most of them carry the sub-prefix New (Dialog New ask Player2
        /// and the like), while this one, Dialog wrong user and later Dialog Change Hand Hint do
        /// not.
        /// </summary>
        public string Dialog_cancel_advice {
            get {
                return ResourceManager.GetString("Dialog cancel advice", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key ends in Player2, with no space before the digit, and the property name keeps
        /// that exact spelling.
        /// </summary>
        public string Dialog_New_ask_Player2 {
            get {
                return ResourceManager.GetString("Dialog New ask Player2", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired with Dialog New failed parse score below; the ask and failed-parse variants are
        /// separate keys.
        /// </summary>
        public string Dialog_New_ask_score {
            get {
                return ResourceManager.GetString("Dialog New ask score", CultureInfo);
            }
        }
        
        /// <summary>
        /// Counterpart of Dialog New ask Player2 for the parse-failure case; it has its own key and
        /// its own fallback.
        /// </summary>
        public string Dialog_New_failed_parse_Player2 {
            get {
                return ResourceManager.GetString("Dialog New failed parse Player2", CultureInfo);
            }
        }
        
        /// <summary>
        /// Parse-failure text for the score step, the partner of Dialog New ask score.
        /// </summary>
        public string Dialog_New_failed_parse_score {
            get {
                return ResourceManager.GetString("Dialog New failed parse score", CultureInfo);
            }
        }
        
        /// <summary>
        /// A third score-related key under Dialog New, separate from both the ask and the
        /// failed-parse entries.
        /// </summary>
        public string Dialog_New_improbable_score {
            get {
                return ResourceManager.GetString("Dialog New improbable score", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase wrong user after the Dialog prefix. This key has no New sub-prefix, unlike its
        /// neighbours.
        /// </summary>
        public string Dialog_wrong_user {
            get {
                return ResourceManager.GetString("Dialog wrong user", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Discard group of spaced keys. It is unrelated, as a key, to ButtonDiscard
        /// and ButtonDiscardAll, which use the no-space style.
        /// </summary>
        public string Discard_accepted {
            get {
                return ResourceManager.GetString("Discard accepted", CultureInfo);
            }
        }
        
        /// <summary>
        /// The word ALL is uppercase inside the key Discard ALL games, and the property name keeps
        /// that casing; a table entry written Discard all games would not match.
        /// </summary>
        public string Discard_ALL_games {
            get {
                return ResourceManager.GetString("Discard ALL games", CultureInfo);
            }
        }
        
        /// <summary>
        /// PM is uppercase inside the key and the property name, the same spelling as in other PM
        /// keys such as Help unknown message in PM.
        /// </summary>
        public string Discard_check_PM {
            get {
                return ResourceManager.GetString("Discard check PM", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key ends in button template, both lowercase. Any placeholders in the stored text are
        /// returned unformatted, because this getter does no formatting.
        /// </summary>
        public string Discard_Game_button_template {
            get {
                return ResourceManager.GetString("Discard Game button template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Select is capitalized after the prefix, both in the key and in the property name.
        /// </summary>
        public string Discard_Select_multiple_games {
            get {
                return ResourceManager.GetString("Discard Select multiple games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Shares the prefix Discard selected games with the next entry, which adds Template. The
        /// two are distinct keys.
        /// </summary>
        public string Discard_selected_games {
            get {
                return ResourceManager.GetString("Discard selected games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Template is capitalized here, unlike button template in Discard Game button template;
        /// the case of each literal matters for lookup.
        /// </summary>
        public string Discard_selected_games_Template {
            get {
                return ResourceManager.GetString("Discard selected games Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Longest key in the Discard group. It is fetched verbatim, so its word order and spacing
        /// have to match the table exactly.
        /// </summary>
        public string Discard_unavailable_for_already_confirmed_games {
            get {
                return ResourceManager.GetString("Discard unavailable for already confirmed games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Returned raw, like every string here: the getter passes back whatever the table holds,
        /// and any formatting happens outside this class.
        /// </summary>
        public string External_player_template {
            get {
                return ResourceManager.GetString("External player template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Separate from Dialog New failed parse score; the two keys are different literals with
        /// separate translations.
        /// </summary>
        public string Failed_to_parse_score {
            get {
                return ResourceManager.GetString("Failed to parse score", CultureInfo);
            }
        }
        
        /// <summary>
        /// Standalone key with no group prefix, resolved per culture like the rest.
        /// </summary>
        public string Failed_to_register_game {
            get {
                return ResourceManager.GetString("Failed to register game", CultureInfo);
            }
        }
        
        /// <summary>
        /// ForceConfirm is one word with no space in the key, unlike the spaced Confirmation group,
        /// so the property and key both start ForceConfirm.
        /// </summary>
        public string ForceConfirm_ask_confirmation {
            get {
                return ResourceManager.GetString("ForceConfirm ask confirmation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Singular variant. Its plural, ForceConfirm games were forcibly confirmed, is a separate
        /// entry, so each needs its own translation.
        /// </summary>
        public string ForceConfirm_game_was_forcibly_confirmed {
            get {
                return ResourceManager.GetString("ForceConfirm game was forcibly confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural counterpart of the entry above; picking singular or plural is left to the caller.
        /// </summary>
        public string ForceConfirm_games_were_forcibly_confirmed {
            get {
                return ResourceManager.GetString("ForceConfirm games were forcibly confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key is ForceConfirm No telegram Id, with lowercase telegram and capital Id, and the
        /// case-sensitive lookup needs that exact casing.
        /// </summary>
        public string ForceConfirm_No_telegram_Id {
            get {
                return ResourceManager.GetString("ForceConfirm No telegram Id", CultureInfo);
            }
        }
        
        /// <summary>
        /// Last ForceConfirm key. Revert unable to recognize game ends with the same words, but it
        /// is a different literal.
        /// </summary>
        public string ForceConfirm_unable_to_recognize_game {
            get {
                return ResourceManager.GetString("ForceConfirm unable to recognize game", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three keys for the same noun, named by grammatical form: genitive, nominative
        /// and plural. This class has no count-based selection; it fetches whichever form is read.
        /// </summary>
        public string game_genitive {
            get {
                return ResourceManager.GetString("game genitive", CultureInfo);
            }
        }
        
        /// <summary>
        /// Nominative form of the game trio; like genitive and plural, it falls back to the neutral
        /// table on its own.
        /// </summary>
        public string game_nominative {
            get {
                return ResourceManager.GetString("game nominative", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural form completing the trio. The hour and joint keys below follow the same
        /// three-form pattern, while place has only nominative and plural.
        /// </summary>
        public string game_plural {
            get {
                return ResourceManager.GetString("game plural", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Help keys. Elo is capitalized within the key and must stay so for the
        /// lookup to succeed.
        /// </summary>
        public string Help_about_Elo {
            get {
                return ResourceManager.GetString("Help about Elo", CultureInfo);
            }
        }
        
        /// <summary>
        /// Shares Help about with three sibling keys (Elo, qualifying, ranking); each is a separate
        /// table entry.
        /// </summary>
        public string Help_about_ideal_game {
            get {
                return ResourceManager.GetString("Help about ideal game", CultureInfo);
            }
        }
        
        /// <summary>
        /// One of the Help about keys; lowercase qualifying is part of the literal.
        /// </summary>
        public string Help_about_qualifying {
            get {
                return ResourceManager.GetString("Help about qualifying", CultureInfo);
            }
        }
        
        /// <summary>
        /// Last of the Help about keys in declaration order.
        /// </summary>
        public string Help_about_ranking {
            get {
                return ResourceManager.GetString("Help about ranking", CultureInfo);
            }
        }
        
        /// <summary>
        /// Standalone Help key with a single word after the prefix.
        /// </summary>
        public string Help_additional {
            get {
                return ResourceManager.GetString("Help additional", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key contains don\'t, an escaped apostrophe inside the literal, while the property
        /// name turns it into don_t, the same scheme as Can_t_play_with_yourself.
        /// </summary>
        public string Help_bug_don_t_show_commands_list {
            get {
                return ResourceManager.GetString("Help bug don\'t show commands list", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired in naming with Help FAQ contents; both end in contents and are separate entries.
        /// </summary>
        public string Help_commands_contents {
            get {
                return ResourceManager.GetString("Help commands contents", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase create game; the later keys Help New and Help Revert capitalize the word after
        /// the prefix.
        /// </summary>
        public string Help_create_game {
            get {
                return ResourceManager.GetString("Help create game", CultureInfo);
            }
        }

        /// <summary>
        /// CustomTitles is written as one camel-case word inside a spaced key, and the property
        /// name keeps it unchanged.
        /// </summary>
        public string Help_CustomTitles_screen {
            get {
                return ResourceManager.GetString("Help CustomTitles screen", CultureInfo);
            }
        }

        /// <summary>
        /// Adds caption to the previous key. Help permissions screen and Help permissions screen
        /// caption use the same screen/caption pairing.
        /// </summary>
        public string Help_CustomTitles_screen_caption {
            get {
                return ResourceManager.GetString("Help CustomTitles screen caption", CultureInfo);
            }
        }
        
        /// <summary>
        /// FAQ is uppercase in both the key and the property name.
        /// </summary>
        public string Help_FAQ_contents {
            get {
                return ResourceManager.GetString("Help FAQ contents", CultureInfo);
            }
        }

        /// <summary>
        /// Help Import has a capital I, matching the capitalized command-style words in keys such
        /// as Help New and Help Top.
        /// </summary>
        public string Help_Import {
            get {
                return ResourceManager.GetString("Help Import", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase words after the prefix; the key is Help more in private.
        /// </summary>
        public string Help_more_in_private {
            get {
                return ResourceManager.GetString("Help more in private", CultureInfo);
            }
        }
        
        /// <summary>
        /// Shares Help more with the previous key but is a different literal.
        /// </summary>
        public string Help_more_info {
            get {
                return ResourceManager.GetString("Help more info", CultureInfo);
            }
        }
        
        /// <summary>
        /// Ends in uppercase PM, part of the exact key text.
        /// </summary>
        public string Help_unknown_message_in_PM {
            get {
                return ResourceManager.GetString("Help unknown message in PM", CultureInfo);
            }
        }
        
        /// <summary>
        /// Capitalized New after the prefix, the same style as Help Import and Help Revert.
        /// </summary>
        public string Help_New {
            get {
                return ResourceManager.GetString("Help New", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key is Help no PM registration: lowercase no, uppercase PM.
        /// </summary>
        public string Help_no_PM_registration {
            get {
                return ResourceManager.GetString("Help no PM registration", CultureInfo);
            }
        }
        
        /// <summary>
        /// Base key of a trio completed by Help permissions screen and Help permissions screen
        /// caption; each resolves separately.
        /// </summary>
        public string Help_permissions {
            get {
                return ResourceManager.GetString("Help permissions", CultureInfo);
            }
        }
        
        /// <summary>
        /// Middle entry of the permissions trio, in the same screen/caption pattern as Help
        /// CustomTitles screen.
        /// </summary>
        public string Help_permissions_screen {
            get {
                return ResourceManager.GetString("Help permissions screen", CultureInfo);
            }
        }
        
        /// <summary>
        /// Caption partner of Help permissions screen, mirroring the CustomTitles pair.
        /// </summary>
        public string Help_permissions_screen_caption {
            get {
                return ResourceManager.GetString("Help permissions screen caption", CultureInfo);
            }
        }
        
        /// <summary>
        /// Capital R, matching the Revert key group further down, though the two are unrelated
        /// lookups.
        /// </summary>
        public string Help_Revert {
            get {
                return ResourceManager.GetString("Help Revert", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase skills after the prefix.
        /// </summary>
        public string Help_skills {
            get {
                return ResourceManager.GetString("Help skills", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase start after the prefix; the key is Help start.
        /// </summary>
        public string Help_start {
            get {
                return ResourceManager.GetString("Help start", CultureInfo);
            }
        }
        
        /// <summary>
        /// Capital T; the key Help Top is distinct from the Top key group.
        /// </summary>
        public string Help_Top {
            get {
                return ResourceManager.GetString("Help Top", CultureInfo);
            }
        }
        
        /// <summary>
        /// Capital W in Whois. Whois unknown near the end of the class is a separate key.
        /// </summary>
        public string Help_Whois {
            get {
                return ResourceManager.GetString("Help Whois", CultureInfo);
            }
        }
        
        /// <summary>
        /// Last of this run of Help keys. Help change language is declared much later in the class.
        /// </summary>
        public string Help_win_decreases_rating {
            get {
                return ResourceManager.GetString("Help win decreases rating", CultureInfo);
            }
        }
        
        /// <summary>
        /// Second three-form noun, built the same way as the game trio: genitive, nominative and
        /// plural as separate keys.
        /// </summary>
        public string hour_genitive {
            get {
                return ResourceManager.GetString("hour genitive", CultureInfo);
            }
        }
        
        /// <summary>
        /// Nominative entry of the hour trio.
        /// </summary>
        public string hour_nominative {
            get {
                return ResourceManager.GetString("hour nominative", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural entry of the hour trio.
        /// </summary>
        public string hour_plural {
            get {
                return ResourceManager.GetString("hour plural", CultureInfo);
            }
        }
        
        /// <summary>
        /// The Icon keys are single camel-case words with no spaces, so key and property name are
        /// identical. Each culture table may override an icon string or leave it to the neutral
        /// fallback.
        /// </summary>
        public string IconGameEqual {
            get {
                return ResourceManager.GetString("IconGameEqual", CultureInfo);
            }
        }
        
        /// <summary>
        /// IconGameLose sits beside IconGameEqual and IconGameWin; the three are separate lookups
        /// with no shared state.
        /// </summary>
        public string IconGameLose {
            get {
                return ResourceManager.GetString("IconGameLose", CultureInfo);
            }
        }
        
        /// <summary>
        /// Third of the IconGame keys.
        /// </summary>
        public string IconGameWin {
            get {
                return ResourceManager.GetString("IconGameWin", CultureInfo);
            }
        }
        
        /// <summary>
        /// Standalone Icon key.
        /// </summary>
        public string IconProfile {
            get {
                return ResourceManager.GetString("IconProfile", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three IconRating keys (Down, Up, Zero); this class chooses none of them, each
        /// is just fetched by name.
        /// </summary>
        public string IconRatingDown {
            get {
                return ResourceManager.GetString("IconRatingDown", CultureInfo);
            }
        }
        
        /// <summary>
        /// IconRatingUp; same no-space convention as the other Icon keys.
        /// </summary>
        public string IconRatingUp {
            get {
                return ResourceManager.GetString("IconRatingUp", CultureInfo);
            }
        }
        
        /// <summary>
        /// IconRatingZero completes the IconRating trio.
        /// </summary>
        public string IconRatingZero {
            get {
                return ResourceManager.GetString("IconRatingZero", CultureInfo);
            }
        }
        
        /// <summary>
        /// IconSelected; declaration order has no effect on lookup.
        /// </summary>
        public string IconSelected {
            get {
                return ResourceManager.GetString("IconSelected", CultureInfo);
            }
        }

        /// <summary>
        /// Declared between IconSelected and IconSettingsFailed rather than in alphabetical order;
        /// lookup goes by key, so position in the class does not matter.
        /// </summary>
        public string IconAttention {
            get {
                return ResourceManager.GetString("IconAttention", CultureInfo);
            }
        }

        /// <summary>
        /// Paired with IconSettingsPassed; both follow the IconSettings prefix.
        /// </summary>
        public string IconSettingsFailed {
            get {
                return ResourceManager.GetString("IconSettingsFailed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Passed counterpart of IconSettingsFailed.
        /// </summary>
        public string IconSettingsPassed {
            get {
                return ResourceManager.GetString("IconSettingsPassed", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Import keys. Most share the sub-prefix Import Tournament, and more of them
        /// appear near the end of the class.
        /// </summary>
        public string Import_Tournament_Ask_link {
            get {
                return ResourceManager.GetString("Import Tournament Ask link", CultureInfo);
            }
        }

        /// <summary>
        /// The key is Import External players hint, with capital E in External.
        /// </summary>
        public string Import_External_players_hint {
            get {
                return ResourceManager.GetString("Import External players hint", CultureInfo);
            }
        }
        
        /// <summary>
        /// PM is uppercase inside the key Import new game PM notification.
        /// </summary>
        public string Import_new_game_PM_notification {
            get {
                return ResourceManager.GetString("Import new game PM notification", CultureInfo);
            }
        }
        
        /// <summary>
        /// Import Not link; Not is capitalized in the key.
        /// </summary>
        public string Import_Not_link {
            get {
                return ResourceManager.GetString("Import Not link", CultureInfo);
            }
        }
        
        /// <summary>
        /// Import Private not allowed; only the word Private is capitalized after the prefix.
        /// </summary>
        public string Import_Private_not_allowed {
            get {
                return ResourceManager.GetString("Import Private not allowed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Base exception key. Import Tournament exception argument, declared later, extends it
        /// with one more word and is a separate entry.
        /// </summary>
        public string Import_Tournament_exception {
            get {
                return ResourceManager.GetString("Import Tournament exception", CultureInfo);
            }
        }
        
        /// <summary>
        /// Import Tournament exists; the later key Import Tournament exists not finished is a
        /// longer, distinct literal.
        /// </summary>
        public string Import_Tournament_exists {
            get {
                return ResourceManager.GetString("Import Tournament exists", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired with the announcement variant below, which adds one more word to the same prefix.
        /// </summary>
        public string Import_Tournament_duplicates_native {
            get {
                return ResourceManager.GetString("Import Tournament duplicates native", CultureInfo);
            }
        }
        
        /// <summary>
        /// Announcement variant of Import Tournament duplicates native.
        /// </summary>
        public string Import_Tournament_duplicates_native_announcement {
            get {
                return ResourceManager.GetString("Import Tournament duplicates native announcement", CultureInfo);
            }
        }
        
        /// <summary>
        /// Import Tournament header; lowercase header.
        /// </summary>
        public string Import_Tournament_header {
            get {
                return ResourceManager.GetString("Import Tournament header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Lowercase words after the Import Tournament prefix.
        /// </summary>
        public string Import_Tournament_no_imported_games {
            get {
                return ResourceManager.GetString("Import Tournament no imported games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Import Tournament too old. The later Import Tournament timeout and Import Tournament
        /// NotFinished keys complete this group.
        /// </summary>
        public string Import_Tournament_too_old {
            get {
                return ResourceManager.GetString("Import Tournament too old", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Inactive keys. Notification and warning each come in a plain version and a
        /// WeakHand version.
        /// </summary>
        public string Inactive_notification {
            get {
                return ResourceManager.GetString("Inactive notification", CultureInfo);
            }
        }
        
        /// <summary>
        /// WeakHand is one camel-case word at the end of the key, a different spelling from Weak
        /// Hand in Decoration Weak Hand link.
        /// </summary>
        public string Inactive_notification_WeakHand {
            get {
                return ResourceManager.GetString("Inactive notification WeakHand", CultureInfo);
            }
        }
        
        /// <summary>
        /// Inactive top explanation has no WeakHand variant in this class.
        /// </summary>
        public string Inactive_top_explanation {
            get {
                return ResourceManager.GetString("Inactive top explanation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plain warning. The WeakHand variant follows as its own key.
        /// </summary>
        public string Inactive_warning {
            get {
                return ResourceManager.GetString("Inactive warning", CultureInfo);
            }
        }
        
        /// <summary>
        /// WeakHand variant of Inactive warning; it is resolved separately, so a culture may
        /// translate one of the pair and fall back for the other.
        /// </summary>
        public string Inactive_warning_WeakHand {
            get {
                return ResourceManager.GetString("Inactive warning WeakHand", CultureInfo);
            }
        }
        
        /// <summary>
        /// Third three-form noun: genitive, nominative and plural keys under joint.
        /// </summary>
        public string joint_genitive {
            get {
                return ResourceManager.GetString("joint genitive", CultureInfo);
            }
        }
        
        /// <summary>
        /// Nominative entry of the joint trio.
        /// </summary>
        public string joint_nominative {
            get {
                return ResourceManager.GetString("joint nominative", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural entry of the joint trio.
        /// </summary>
        public string joint_plural {
            get {
                return ResourceManager.GetString("joint plural", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Language keys (Ar, En, Ru here; Pl and Ka further down). Each is read
        /// through the instance's CultureInfo like any other entry.
        /// </summary>
        public string Language_Ar {
            get {
                return ResourceManager.GetString("Language Ar", CultureInfo);
            }
        }
        
        /// <summary>
        /// Language En; a two-letter suffix with capital first letter, the same as its siblings.
        /// </summary>
        public string Language_En {
            get {
                return ResourceManager.GetString("Language En", CultureInfo);
            }
        }
        
        /// <summary>
        /// Last of the Language keys declared in this block.
        /// </summary>
        public string Language_Ru {
            get {
                return ResourceManager.GetString("Language Ru", CultureInfo);
            }
        }
        
        /// <summary>
        /// Paired with Login success message; both are spaced keys under the Login prefix.
        /// </summary>
        public string Login_message {
            get {
                return ResourceManager.GetString("Login message", CultureInfo);
            }
        }
        
        /// <summary>
        /// Success counterpart of Login message.
        /// </summary>
        public string Login_success_message {
            get {
                return ResourceManager.GetString("Login success message", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the MyInfo keys; MyInfo is written as one camel-case word at the start of a
        /// spaced key.
        /// </summary>
        public string MyInfo_another_rating_link {
            get {
                return ResourceManager.GetString("MyInfo another rating link", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo game; the later MyInfo qualifying game is a separate key.
        /// </summary>
        public string MyInfo_game {
            get {
                return ResourceManager.GetString("MyInfo game", CultureInfo);
            }
        }
        
        /// <summary>
        /// Base header key. Three longer header keys follow (Filtered by, imported games, no
        /// games), each a distinct literal.
        /// </summary>
        public string MyInfo_header {
            get {
                return ResourceManager.GetString("MyInfo header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Filtered by is capitalized as written, and the property name keeps that spelling.
        /// </summary>
        public string MyInfo_header_Filtered_by {
            get {
                return ResourceManager.GetString("MyInfo header Filtered by", CultureInfo);
            }
        }
        
        /// <summary>
        /// Header variant for imported games.
        /// </summary>
        public string MyInfo_header_imported_games {
            get {
                return ResourceManager.GetString("MyInfo header imported games", CultureInfo);
            }
        }
        /// <summary>
        /// Header variant for no games.
        /// </summary>
        public string MyInfo_header_no_games {
            get {
                return ResourceManager.GetString("MyInfo header no games", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo import record; MyInfo record below is a shorter, separate key.
        /// </summary>
        public string MyInfo_import_record {
            get {
                return ResourceManager.GetString("MyInfo import record", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo inactive; lowercase.
        /// </summary>
        public string MyInfo_inactive {
            get {
                return ResourceManager.GetString("MyInfo inactive", CultureInfo);
            }
        }
        
        /// <summary>
        /// Joint is capitalized in this key; the three-form joint keys further up are lowercase and
        /// unrelated as lookups.
        /// </summary>
        public string MyInfo_Joint_games {
            get {
                return ResourceManager.GetString("MyInfo Joint games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Negative counterpart of MyInfo Joint games, with the same capitalization.
        /// </summary>
        public string MyInfo_No_Joint_games {
            get {
                return ResourceManager.GetString("MyInfo No Joint games", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo qualification points; lowercase words after the prefix.
        /// </summary>
        public string MyInfo_qualification_points {
            get {
                return ResourceManager.GetString("MyInfo qualification points", CultureInfo);
            }
        }
        
        /// <summary>
        /// Separate from MyInfo game; the keys differ by the word qualifying.
        /// </summary>
        public string MyInfo_qualifying_game {
            get {
                return ResourceManager.GetString("MyInfo qualifying game", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo record; the base form of MyInfo import record.
        /// </summary>
        public string MyInfo_record {
            get {
                return ResourceManager.GetString("MyInfo record", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo unrated; lowercase.
        /// </summary>
        public string MyInfo_unrated {
            get {
                return ResourceManager.GetString("MyInfo unrated", CultureInfo);
            }
        }
        
        /// <summary>
        /// The Url entry is an ordinary localized string, so each culture table can hold its own
        /// value, with the neutral value used when the culture has none.
        /// </summary>
        public string MyInfo_Url {
            get {
                return ResourceManager.GetString("MyInfo Url", CultureInfo);
            }
        }
        
        /// <summary>
        /// MyInfo you; lowercase.
        /// </summary>
        public string MyInfo_you {
            get {
                return ResourceManager.GetString("MyInfo you", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the New confirmed keys. The singular game and plural games each have a Header
        /// and a Template, which gives four independent lookups.
        /// </summary>
        public string New_confirmed_game_Header {
            get {
                return ResourceManager.GetString("New confirmed game Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Singular template key. Its Header partner is resolved separately and may come from a
        /// different culture level.
        /// </summary>
        public string New_confirmed_game_Template {
            get {
                return ResourceManager.GetString("New confirmed game Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural header key; the literal differs from the singular only by games.
        /// </summary>
        public string New_confirmed_games_Header {
            get {
                return ResourceManager.GetString("New confirmed games Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural template key, the fourth of the confirmed set.
        /// </summary>
        public string New_confirmed_games_Template {
            get {
                return ResourceManager.GetString("New confirmed games Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// New discarded game Template, with capital T in Template.
        /// </summary>
        public string New_discarded_game_Template {
            get {
                return ResourceManager.GetString("New discarded game Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// New expired game Template has the same shape as the discarded key.
        /// </summary>
        public string New_expired_game_Template {
            get {
                return ResourceManager.GetString("New expired game Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// New discarded match; no Template suffix.
        /// </summary>
        public string New_discarded_match {
            get {
                return ResourceManager.GetString("New discarded match", CultureInfo);
            }
        }
        
        /// <summary>
        /// New game Confirm request; Confirm is capitalized in the key.
        /// </summary>
        public string New_game_Confirm_request {
            get {
                return ResourceManager.GetString("New game Confirm request", CultureInfo);
            }
        }
        
        /// <summary>
        /// Capitals in Daily appear only at the start of the phrase; the key is New game Daily
        /// limit has reached.
        /// </summary>
        public string New_game_Daily_limit_has_reached {
            get {
                return ResourceManager.GetString("New game Daily limit has reached", CultureInfo);
            }
        }
        
        /// <summary>
        /// Discard counterpart of New game Confirm request.
        /// </summary>
        public string New_game_Discard_request {
            get {
                return ResourceManager.GetString("New game Discard request", CultureInfo);
            }
        }
        
        /// <summary>
        /// New game Not supported group.
        /// </summary>
        public string New_game_Not_supported_group {
            get {
                return ResourceManager.GetString("New game Not supported group", CultureInfo);
            }
        }
        
        /// <summary>
        /// New game Only in chat.
        /// </summary>
        public string New_game_Only_in_chat {
            get {
                return ResourceManager.GetString("New game Only in chat", CultureInfo);
            }
        }
        /// <summary>
        /// Declared among the New game keys but named under its own Ephemeral prefix; lookup
        /// depends only on the literal.
        /// </summary>
        public string Ephemeral_not_admin_notice {
            get {
                return ResourceManager.GetString("Ephemeral not admin notice", CultureInfo);
            }
        }

        /// <summary>
        /// New ideal game note; lowercase note.
        /// </summary>
        public string New_ideal_game_note {
            get {
                return ResourceManager.GetString("New ideal game note", CultureInfo);
            }
        }
        
        /// <summary>
        /// Longer form of New short qualification note; the two are separate entries.
        /// </summary>
        public string New_qualification_note {
            get {
                return ResourceManager.GetString("New qualification note", CultureInfo);
            }
        }
        
        /// <summary>
        /// New rating; a two-word key.
        /// </summary>
        public string New_rating {
            get {
                return ResourceManager.GetString("New rating", CultureInfo);
            }
        }
        
        /// <summary>
        /// Short variant of New qualification note.
        /// </summary>
        public string New_short_qualification_note {
            get {
                return ResourceManager.GetString("New short qualification note", CultureInfo);
            }
        }
        
        /// <summary>
        /// Unconfirmed set, built like the confirmed set: singular and plural, each with a Header
        /// and a Template.
        /// </summary>
        public string New_unconfirmed_game_Header {
            get {
                return ResourceManager.GetString("New unconfirmed game Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Singular template of the unconfirmed set.
        /// </summary>
        public string New_unconfirmed_game_Template {
            get {
                return ResourceManager.GetString("New unconfirmed game Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural header of the unconfirmed set.
        /// </summary>
        public string New_unconfirmed_games_Header {
            get {
                return ResourceManager.GetString("New unconfirmed games Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural template of the unconfirmed set.
        /// </summary>
        public string New_unconfirmed_games_Template {
            get {
                return ResourceManager.GetString("New unconfirmed games Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// New unrecognizable Header; paired with the Template entry below.
        /// </summary>
        public string New_unrecognizable_Header {
            get {
                return ResourceManager.GetString("New unrecognizable Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Template partner of New unrecognizable Header.
        /// </summary>
        public string New_unrecognizable_Template {
            get {
                return ResourceManager.GetString("New unrecognizable Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// The line break comes from the resource table for the current culture, not from
        /// Environment.NewLine, so its value is whatever the table stores under NewLine.
        /// </summary>
        public string NewLine {
            get {
                return ResourceManager.GetString("NewLine", CultureInfo);
            }
        }
        
        /// <summary>
        /// Not allowed user; a spaced key with no group prefix.
        /// </summary>
        public string Not_allowed_user {
            get {
                return ResourceManager.GetString("Not allowed user", CultureInfo);
            }
        }
        
        /// <summary>
        /// PM is uppercase inside Not PM command.
        /// </summary>
        public string Not_PM_command {
            get {
                return ResourceManager.GetString("Not PM command", CultureInfo);
            }
        }
        
        /// <summary>
        /// Single-word key; any placeholders in the stored text are left for the caller to fill.
        /// </summary>
        public string Pagination {
            get {
                return ResourceManager.GetString("Pagination", CultureInfo);
            }
        }
        
        /// <summary>
        /// The place noun has only nominative and plural keys. Unlike game, hour and joint, no
        /// place genitive key exists in this class.
        /// </summary>
        public string place_nominative {
            get {
                return ResourceManager.GetString("place nominative", CultureInfo);
            }
        }
        
        /// <summary>
        /// Plural partner of place nominative.
        /// </summary>
        public string place_plural {
            get {
                return ResourceManager.GetString("place plural", CultureInfo);
            }
        }
        
        /// <summary>
        /// Player confirmed match; a standalone key.
        /// </summary>
        public string Player_confirmed_match {
            get {
                return ResourceManager.GetString("Player confirmed match", CultureInfo);
            }
        }
        
        /// <summary>
        /// Qualification congrats; a standalone key.
        /// </summary>
        public string Qualification_congrats {
            get {
                return ResourceManager.GetString("Qualification congrats", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Rank keys. Grade1 to Grade5 carry the digit directly after Grade with no
        /// space, and the literal must keep that form.
        /// </summary>
        public string Rank_Beginner {
            get {
                return ResourceManager.GetString("Rank Beginner", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Grade1.
        /// </summary>
        public string Rank_Grade1 {
            get {
                return ResourceManager.GetString("Rank Grade1", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Grade2.
        /// </summary>
        public string Rank_Grade2 {
            get {
                return ResourceManager.GetString("Rank Grade2", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Grade3.
        /// </summary>
        public string Rank_Grade3 {
            get {
                return ResourceManager.GetString("Rank Grade3", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Grade4.
        /// </summary>
        public string Rank_Grade4 {
            get {
                return ResourceManager.GetString("Rank Grade4", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Grade5, the last numbered grade key.
        /// </summary>
        public string Rank_Grade5 {
            get {
                return ResourceManager.GetString("Rank Grade5", CultureInfo);
            }
        }
        
        /// <summary>
        /// InternationalMaster is one camel-case word inside the key.
        /// </summary>
        public string Rank_InternationalMaster {
            get {
                return ResourceManager.GetString("Rank InternationalMaster", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank Master; distinct from Rank MasterCandidate below.
        /// </summary>
        public string Rank_Master {
            get {
                return ResourceManager.GetString("Rank Master", CultureInfo);
            }
        }
        
        /// <summary>
        /// MasterCandidate is one word; the key is Rank MasterCandidate.
        /// </summary>
        public string Rank_MasterCandidate {
            get {
                return ResourceManager.GetString("Rank MasterCandidate", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rank template; lowercase template.
        /// </summary>
        public string Rank_template {
            get {
                return ResourceManager.GetString("Rank template", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three Rating Import keys.
        /// </summary>
        public string Rating_Import_not_allowed_multiple {
            get {
                return ResourceManager.GetString("Rating Import not allowed multiple", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key is fetched with the exact spelling Rating Import successfull, so a table entry
        /// spelled any other way would not match.
        /// </summary>
        public string Rating_Import_successfull {
            get {
                return ResourceManager.GetString("Rating Import successfull", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rating Import wrong command format; it shares its wording with Merge wrong command
        /// format and Wrong command format, but all three are distinct keys.
        /// </summary>
        public string Rating_Import_wrong_command_format {
            get {
                return ResourceManager.GetString("Rating Import wrong command format", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Merge keys.
        /// </summary>
        public string Merge_wrong_command_format {
            get {
                return ResourceManager.GetString("Merge wrong command format", CultureInfo);
            }
        }

        /// <summary>
        /// Merge player not found.
        /// </summary>
        public string Merge_player_not_found {
            get {
                return ResourceManager.GetString("Merge player not found", CultureInfo);
            }
        }

        /// <summary>
        /// Merge confirmation header.
        /// </summary>
        public string Merge_confirmation_header {
            get {
                return ResourceManager.GetString("Merge confirmation header", CultureInfo);
            }
        }

        /// <summary>
        /// Source template; paired with Merge destination template.
        /// </summary>
        public string Merge_source_template {
            get {
                return ResourceManager.GetString("Merge source template", CultureInfo);
            }
        }

        /// <summary>
        /// Destination counterpart of Merge source template.
        /// </summary>
        public string Merge_destination_template {
            get {
                return ResourceManager.GetString("Merge destination template", CultureInfo);
            }
        }

        /// <summary>
        /// Merge warning rating not recalculated.
        /// </summary>
        public string Merge_warning_rating_not_recalculated {
            get {
                return ResourceManager.GetString("Merge warning rating not recalculated", CultureInfo);
            }
        }

        /// <summary>
        /// Merge common games.
        /// </summary>
        public string Merge_common_games {
            get {
                return ResourceManager.GetString("Merge common games", CultureInfo);
            }
        }

        /// <summary>
        /// Merge done.
        /// </summary>
        public string Merge_done {
            get {
                return ResourceManager.GetString("Merge done", CultureInfo);
            }
        }

        /// <summary>
        /// Merge field button template; lowercase throughout after the prefix.
        /// </summary>
        public string Merge_field_button_template {
            get {
                return ResourceManager.GetString("Merge field button template", CultureInfo);
            }
        }

        /// <summary>
        /// Merge empty value; last of the Merge group.
        /// </summary>
        public string Merge_empty_value {
            get {
                return ResourceManager.GetString("Merge empty value", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rating name trio (Chess, Tennis, TT), parallel in suffixes to the Bot name trio but a
        /// separate set of keys.
        /// </summary>
        public string Rating_name_Chess {
            get {
                return ResourceManager.GetString("Rating name Chess", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rating name Tennis.
        /// </summary>
        public string Rating_name_Tennis {
            get {
                return ResourceManager.GetString("Rating name Tennis", CultureInfo);
            }
        }
        
        /// <summary>
        /// Rating name TT; TT is kept as written, the same as in Bot name TT.
        /// </summary>
        public string Rating_name_TT {
            get {
                return ResourceManager.GetString("Rating name TT", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three Refresh confirmation keys.
        /// </summary>
        public string Refresh_chat_list_command_confirm {
            get {
                return ResourceManager.GetString("Refresh chat list command confirm", CultureInfo);
            }
        }
        
        /// <summary>
        /// Refresh command confirm.
        /// </summary>
        public string Refresh_command_confirm {
            get {
                return ResourceManager.GetString("Refresh command confirm", CultureInfo);
            }
        }
        
        /// <summary>
        /// Refresh rights confirm.
        /// </summary>
        public string Refresh_rights_confirm {
            get {
                return ResourceManager.GetString("Refresh rights confirm", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Reminder keys. The direct and opponent variants each have a PM-based
        /// version.
        /// </summary>
        public string Reminder_direct {
            get {
                return ResourceManager.GetString("Reminder direct", CultureInfo);
            }
        }

        /// <summary>
        /// The key contains a hyphen, Reminder direct PM-based, which the property name turns into
        /// an underscore. The table entry must use the hyphen.
        /// </summary>
        public string Reminder_direct_PM_based {
            get {
                return ResourceManager.GetString("Reminder direct PM-based", CultureInfo);
            }
        }

        /// <summary>
        /// Reminder last warning; the later key Reminder last warning AutoConfirm extends it and is
        /// separate.
        /// </summary>
        public string Reminder_last_warning {
            get {
                return ResourceManager.GetString("Reminder last warning", CultureInfo);
            }
        }

        /// <summary>
        /// Reminder opponent; its PM-based variant follows.
        /// </summary>
        public string Reminder_opponent {
            get {
                return ResourceManager.GetString("Reminder opponent", CultureInfo);
            }
        }

        /// <summary>
        /// Hyphenated key like Reminder direct PM-based; the property name uses an underscore where
        /// the key has the hyphen.
        /// </summary>
        public string Reminder_opponent_PM_based {
            get {
                return ResourceManager.GetString("Reminder opponent PM-based", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Revert keys.
        /// </summary>
        public string Revert_ask_confirmation {
            get {
                return ResourceManager.GetString("Revert ask confirmation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Revert OK Header, with uppercase OK; paired with Revert OK Template.
        /// </summary>
        public string Revert_OK_Header {
            get {
                return ResourceManager.GetString("Revert OK Header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Template partner of Revert OK Header.
        /// </summary>
        public string Revert_OK_Template {
            get {
                return ResourceManager.GetString("Revert OK Template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Revert PM results discarded.
        /// </summary>
        public string Revert_PM_results_discarded {
            get {
                return ResourceManager.GetString("Revert PM results discarded", CultureInfo);
            }
        }
        
        /// <summary>
        /// Revert timeout.
        /// </summary>
        public string Revert_timeout {
            get {
                return ResourceManager.GetString("Revert timeout", CultureInfo);
            }
        }
        
        /// <summary>
        /// Revert unable to recognize game.
        /// </summary>
        public string Revert_unable_to_recognize_game {
            get {
                return ResourceManager.GetString("Revert unable to recognize game", CultureInfo);
            }
        }

        /// <summary>
        /// Revert no games to revert.
        /// </summary>
        public string Revert_no_games_to_revert {
            get {
                return ResourceManager.GetString("Revert no games to revert", CultureInfo);
            }
        }

        /// <summary>
        /// Revert tournament button.
        /// </summary>
        public string Revert_tournament_button {
            get {
                return ResourceManager.GetString("Revert tournament button", CultureInfo);
            }
        }
        
        /// <summary>
        /// Revert tournament reverted header; last Revert key.
        /// </summary>
        public string Revert_tournament_reverted_header {
            get {
                return ResourceManager.GetString("Revert tournament reverted header", CultureInfo);
            }
        }
        
        /// <summary>
        /// Search Button Continue search; Button and Continue are capitalized in the key.
        /// </summary>
        public string Search_Button_Continue_search {
            get {
                return ResourceManager.GetString("Search Button Continue search", CultureInfo);
            }
        }
        
        /// <summary>
        /// Search explanation.
        /// </summary>
        public string Search_explanation {
            get {
                return ResourceManager.GetString("Search explanation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Search qualification note.
        /// </summary>
        public string Search_qualification_note {
            get {
                return ResourceManager.GetString("Search qualification note", CultureInfo);
            }
        }
        
        /// <summary>
        /// Search Switch to PM.
        /// </summary>
        public string Search_Switch_to_PM {
            get {
                return ResourceManager.GetString("Search Switch to PM", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the many Settings keys. Settings Action keys form a sub-group that continues
        /// down to Settings Action Top limit and resumes with Settings Action Location Ask further
        /// on.
        /// </summary>
        public string Settings_Action_Back_to_chat_list {
            get {
                return ResourceManager.GetString("Settings Action Back to chat list", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Back to chat settings.
        /// </summary>
        public string Settings_Action_Back_to_chat_settings {
            get {
                return ResourceManager.GetString("Settings Action Back to chat settings", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Back to settings.
        /// </summary>
        public string Settings_Action_Back_to_settings {
            get {
                return ResourceManager.GetString("Settings Action Back to settings", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Edit admins; it differs from Settings Edit admins below only by the word
        /// Action.
        /// </summary>
        public string Settings_Action_Edit_admins {
            get {
                return ResourceManager.GetString("Settings Action Edit admins", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action join messages; lowercase join.
        /// </summary>
        public string Settings_Action_join_messages {
            get {
                return ResourceManager.GetString("Settings Action join messages", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Language; distinct from Settings Language button.
        /// </summary>
        public string Settings_Action_Language {
            get {
                return ResourceManager.GetString("Settings Action Language", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key contains a hyphen, Re-check, which the property name turns into an underscore
        /// (Re_check), the same treatment as PM-based.
        /// </summary>
        public string Settings_Action_Re_check_permissions {
            get {
                return ResourceManager.GetString("Settings Action Re-check permissions", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Action Top; the base of the interval and limit keys that follow.
        /// </summary>
        public string Settings_Action_Top {
            get {
                return ResourceManager.GetString("Settings Action Top", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Top interval.
        /// </summary>
        public string Settings_Action_Top_interval {
            get {
                return ResourceManager.GetString("Settings Action Top interval", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Action Top limit.
        /// </summary>
        public string Settings_Action_Top_limit {
            get {
                return ResourceManager.GetString("Settings Action Top limit", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings all list.
        /// </summary>
        public string Settings_all_list {
            get {
                return ResourceManager.GetString("Settings all list", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of three Settings AnswerCallback keys; AnswerCallback is one camel-case word
        /// inside the key.
        /// </summary>
        public string Settings_AnswerCallback_obtaining_admins {
            get {
                return ResourceManager.GetString("Settings AnswerCallback obtaining admins", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings AnswerCallback permissions check failed.
        /// </summary>
        public string Settings_AnswerCallback_permissions_check_failed {
            get {
                return ResourceManager.GetString("Settings AnswerCallback permissions check failed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings AnswerCallback unable remove owner.
        /// </summary>
        public string Settings_AnswerCallback_unable_remove_owner {
            get {
                return ResourceManager.GetString("Settings AnswerCallback unable remove owner", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings chats.
        /// </summary>
        public string Settings_chats {
            get {
                return ResourceManager.GetString("Settings chats", CultureInfo);
            }
        }
        
        /// <summary>
        /// The digit 1 is part of the key text, Settings Choose 1 chat to manage, and it is a
        /// separate entry from the next key, which has no digit.
        /// </summary>
        public string Settings_Choose_1_chat_to_manage {
            get {
                return ResourceManager.GetString("Settings Choose 1 chat to manage", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Choose chat to manage.
        /// </summary>
        public string Settings_Choose_chat_to_manage {
            get {
                return ResourceManager.GetString("Settings Choose chat to manage", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Edit admins; without the Action word, so not the same key as Settings Action
        /// Edit admins.
        /// </summary>
        public string Settings_Edit_admins {
            get {
                return ResourceManager.GetString("Settings Edit admins", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Header.
        /// </summary>
        public string Settings_Header {
            get {
                return ResourceManager.GetString("Settings Header", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Settings inaccessible keys.
        /// </summary>
        public string Settings_inaccessible_section_button {
            get {
                return ResourceManager.GetString("Settings inaccessible section button", CultureInfo);
            }
        }

        /// <summary>
        /// Settings inaccessible header.
        /// </summary>
        public string Settings_inaccessible_header {
            get {
                return ResourceManager.GetString("Settings inaccessible header", CultureInfo);
            }
        }

        /// <summary>
        /// Settings inaccessible recheck button; recheck is one word here, unlike Re-check in the
        /// Action key.
        /// </summary>
        public string Settings_inaccessible_recheck_button {
            get {
                return ResourceManager.GetString("Settings inaccessible recheck button", CultureInfo);
            }
        }

        /// <summary>
        /// Settings inaccessible forget button.
        /// </summary>
        public string Settings_inaccessible_forget_button {
            get {
                return ResourceManager.GetString("Settings inaccessible forget button", CultureInfo);
            }
        }

        /// <summary>
        /// Settings inaccessible still unreachable.
        /// </summary>
        public string Settings_inaccessible_still_unreachable {
            get {
                return ResourceManager.GetString("Settings inaccessible still unreachable", CultureInfo);
            }
        }

        /// <summary>
        /// The word order differs from the inaccessible group: this key is Settings chat became
        /// inaccessible.
        /// </summary>
        public string Settings_chat_became_inaccessible {
            get {
                return ResourceManager.GetString("Settings chat became inaccessible", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Language button.
        /// </summary>
        public string Settings_Language_button {
            get {
                return ResourceManager.GetString("Settings Language button", CultureInfo);
            }
        }

        /// <summary>
        /// MinimalChatMemberCount is one camel-case word inside the key.
        /// </summary>
        public string Settings_MinimalChatMemberCount {
            get {
                return ResourceManager.GetString("Settings MinimalChatMemberCount", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings not allowed; the next key extends it with for chat.
        /// </summary>
        public string Settings_not_allowed {
            get {
                return ResourceManager.GetString("Settings not allowed", CultureInfo);
            }
        }

        /// <summary>
        /// Settings not allowed for chat.
        /// </summary>
        public string Settings_not_allowed_for_chat {
            get {
                return ResourceManager.GetString("Settings not allowed for chat", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Only chat admins.
        /// </summary>
        public string Settings_Only_chat_admins {
            get {
                return ResourceManager.GetString("Settings Only chat admins", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key is fetched with the exact spelling Settings permisions incomplete, so any table
        /// entry has to use that same spelling.
        /// </summary>
        public string Settings_permisions_incomplete {
            get {
                return ResourceManager.GetString("Settings permisions incomplete", CultureInfo);
            }
        }
        
        /// <summary>
        /// Same spelling of permisions as the previous key, Settings permisions ok.
        /// </summary>
        public string Settings_permisions_ok {
            get {
                return ResourceManager.GetString("Settings permisions ok", CultureInfo);
            }
        }
        
        /// <summary>
        /// Base of the Settings profile group, which runs through the RTTF and Main hand keys.
        /// </summary>
        public string Settings_profile {
            get {
                return ResourceManager.GetString("Settings profile", CultureInfo);
            }
        }
        
        /// <summary>
        /// RTTF is uppercase in the Settings profile keys. The later keys spelled Rttf Linked By
        /// Organizer Telegram and Push RttfProfileLinked use different casing and are unrelated
        /// literals.
        /// </summary>
        public string Settings_profile_Ask_RTTF {
            get {
                return ResourceManager.GetString("Settings profile Ask RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Settings profile button keys.
        /// </summary>
        public string Settings_profile_button_Confirm_RTTF {
            get {
                return ResourceManager.GetString("Settings profile button Confirm RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Link new RTTF; distinct from Link RTTF below.
        /// </summary>
        public string Settings_profile_button_Link_new_RTTF {
            get {
                return ResourceManager.GetString("Settings profile button Link new RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Link RTTF.
        /// </summary>
        public string Settings_profile_button_Link_RTTF {
            get {
                return ResourceManager.GetString("Settings profile button Link RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Use RTTF name.
        /// </summary>
        public string Settings_profile_button_Use_RTTF_name {
            get {
                return ResourceManager.GetString("Settings profile button Use RTTF name", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Use Telegram name.
        /// </summary>
        public string Settings_profile_button_Use_Telegram_name {
            get {
                return ResourceManager.GetString("Settings profile button Use Telegram name", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Unlink RTTF.
        /// </summary>
        public string Settings_profile_button_Unlink_RTTF {
            get {
                return ResourceManager.GetString("Settings profile button Unlink RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile No RTTF.
        /// </summary>
        public string Settings_profile_No_RTTF {
            get {
                return ResourceManager.GetString("Settings profile No RTTF", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key contains a dot, RTTF Error.IncorrectId, and the property name replaces the dot
        /// with an underscore. The table entry must contain the dot.
        /// </summary>
        public string Settings_profile_RTTF_Error_IncorrectId {
            get {
                return ResourceManager.GetString("Settings profile RTTF Error.IncorrectId", CultureInfo);
            }
        }
        
        /// <summary>
        /// Dotted key Error.IncorrectUri, handled the same way as IncorrectId.
        /// </summary>
        public string Settings_profile_RTTF_Error_IncorrectUri {
            get {
                return ResourceManager.GetString("Settings profile RTTF Error.IncorrectUri", CultureInfo);
            }
        }
        
        /// <summary>
        /// Dotted key Error.UnavailableUri, the third of the Error keys.
        /// </summary>
        public string Settings_profile_RTTF_Error_UnavailableUri {
            get {
                return ResourceManager.GetString("Settings profile RTTF Error.UnavailableUri", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile RTTF not confirmed; the alert variant follows.
        /// </summary>
        public string Settings_profile_RTTF_not_confirmed {
            get {
                return ResourceManager.GetString("Settings profile RTTF not confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Alert variant of the not confirmed key.
        /// </summary>
        public string Settings_profile_RTTF_not_confirmed_alert {
            get {
                return ResourceManager.GetString("Settings profile RTTF not confirmed alert", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile RTTF already linked.
        /// </summary>
        public string Settings_profile_RTTF_already_linked {
            get {
                return ResourceManager.GetString("Settings profile RTTF already linked", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile RTTF must unlink first.
        /// </summary>
        public string Settings_profile_RTTF_must_unlink_first {
            get {
                return ResourceManager.GetString("Settings profile RTTF must unlink first", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile RTTF parsing error.
        /// </summary>
        public string Settings_profile_RTTF_parsing_error {
            get {
                return ResourceManager.GetString("Settings profile RTTF parsing error", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Language; separate from Settings Language button and Settings
        /// Action Language.
        /// </summary>
        public string Settings_profile_button_Language {
            get {
                return ResourceManager.GetString("Settings profile button Language", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile button Main hand; Main is capitalized, hand is not.
        /// </summary>
        public string Settings_profile_button_Main_hand {
            get {
                return ResourceManager.GetString("Settings profile button Main hand", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Settings profile Main hand keys.
        /// </summary>
        public string Settings_profile_Main_hand_hint {
            get {
                return ResourceManager.GetString("Settings profile Main hand hint", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Main hand option.
        /// </summary>
        public string Settings_profile_Main_hand_option {
            get {
                return ResourceManager.GetString("Settings profile Main hand option", CultureInfo);
            }
        }

        /// <summary>
        /// Settings profile Main hand confirm banner.
        /// </summary>
        public string Settings_profile_Main_hand_confirm_banner {
            get {
                return ResourceManager.GetString("Settings profile Main hand confirm banner", CultureInfo);
            }
        }

        /// <summary>
        /// Settings profile Main hand set.
        /// </summary>
        public string Settings_profile_Main_hand_set {
            get {
                return ResourceManager.GetString("Settings profile Main hand set", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Main hand locked.
        /// </summary>
        public string Settings_profile_Main_hand_locked {
            get {
                return ResourceManager.GetString("Settings profile Main hand locked", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Main hand confirm action; it shares Main hand confirm with the banner
        /// key but is a separate entry.
        /// </summary>
        public string Settings_profile_Main_hand_confirm_action {
            get {
                return ResourceManager.GetString("Settings profile Main hand confirm action", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Main hand changed.
        /// </summary>
        public string Settings_profile_Main_hand_changed {
            get {
                return ResourceManager.GetString("Settings profile Main hand changed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Main hand confirmed; last of the Main hand keys.
        /// </summary>
        public string Settings_profile_Main_hand_confirmed {
            get {
                return ResourceManager.GetString("Settings profile Main hand confirmed", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile Select languages; separate from Settings Select languages below.
        /// </summary>
        public string Settings_profile_Select_languages {
            get {
                return ResourceManager.GetString("Settings profile Select languages", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings profile RTTF switch name hint.
        /// </summary>
        public string Settings_profile_RTTF_switch_name_hint {
            get {
                return ResourceManager.GetString("Settings profile RTTF switch name hint", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of a YES/NO pair; both words are uppercase in the keys.
        /// </summary>
        public string Settings_remove_join_messages_NO {
            get {
                return ResourceManager.GetString("Settings remove join messages NO", CultureInfo);
            }
        }
        
        /// <summary>
        /// YES counterpart of Settings remove join messages NO.
        /// </summary>
        public string Settings_remove_join_messages_YES {
            get {
                return ResourceManager.GetString("Settings remove join messages YES", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings RTTF link recommendation; no profile sub-prefix, unlike the other RTTF keys.
        /// </summary>
        public string Settings_RTTF_link_recommendation {
            get {
                return ResourceManager.GetString("Settings RTTF link recommendation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Select languages.
        /// </summary>
        public string Settings_Select_languages {
            get {
                return ResourceManager.GetString("Settings Select languages", CultureInfo);
            }
        }
        
        /// <summary>
        /// Settings Select Top; last of this run of Settings keys.
        /// </summary>
        public string Settings_Select_Top {
            get {
                return ResourceManager.GetString("Settings Select Top", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Top keys; the location-related Top keys appear further down.
        /// </summary>
        public string Top_active_chat_title {
            get {
                return ResourceManager.GetString("Top active chat title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top active personal title; the ALL variant follows.
        /// </summary>
        public string Top_active_personal_title {
            get {
                return ResourceManager.GetString("Top active personal title", CultureInfo);
            }
        }
        
        /// <summary>
        /// ALL is uppercase at the end of the key.
        /// </summary>
        public string Top_active_personal_title_ALL {
            get {
                return ResourceManager.GetString("Top active personal title ALL", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top alternative username.
        /// </summary>
        public string Top_alternative_username {
            get {
                return ResourceManager.GetString("Top alternative username", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top Ask chat; the No location and Show location variants are declared later.
        /// </summary>
        public string Top_Ask_chat {
            get {
                return ResourceManager.GetString("Top Ask chat", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top Ask interval; its in-chat variant follows.
        /// </summary>
        public string Top_Ask_interval {
            get {
                return ResourceManager.GetString("Top Ask interval", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top Ask interval in chat.
        /// </summary>
        public string Top_Ask_interval_in_chat {
            get {
                return ResourceManager.GetString("Top Ask interval in chat", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Top Button keys; Button is capitalized.
        /// </summary>
        public string Top_Button_Active_template {
            get {
                return ResourceManager.GetString("Top Button Active template", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top Button All chats.
        /// </summary>
        public string Top_Button_All_chats {
            get {
                return ResourceManager.GetString("Top Button All chats", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top Button All rated.
        /// </summary>
        public string Top_Button_All_rated {
            get {
                return ResourceManager.GetString("Top Button All rated", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top chat footer.
        /// </summary>
        public string Top_chat_footer {
            get {
                return ResourceManager.GetString("Top chat footer", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top chat title; distinct from Top active chat title.
        /// </summary>
        public string Top_chat_title {
            get {
                return ResourceManager.GetString("Top chat title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top day; the periodic keys Top monthly, Top weekly and Top yearly follow.
        /// </summary>
        public string Top_day {
            get {
                return ResourceManager.GetString("Top day", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top full game line; the qualifying variant follows.
        /// </summary>
        public string Top_full_game_line {
            get {
                return ResourceManager.GetString("Top full game line", CultureInfo);
            }
        }

        /// <summary>
        /// Top full qualifying game line.
        /// </summary>
        public string Top_full_qualifying_game_line {
            get {
                return ResourceManager.GetString("Top full qualifying game line", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top game line.
        /// </summary>
        public string Top_game_line {
            get {
                return ResourceManager.GetString("Top game line", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top games.
        /// </summary>
        public string Top_games {
            get {
                return ResourceManager.GetString("Top games", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top highlight my game line.
        /// </summary>
        public string Top_highlight_my_game_line {
            get {
                return ResourceManager.GetString("Top highlight my game line", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top monthly.
        /// </summary>
        public string Top_monthly {
            get {
                return ResourceManager.GetString("Top monthly", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top myinfo link; myinfo is lowercase here, unlike the MyInfo prefix, and case-sensitive
        /// lookup treats them differently.
        /// </summary>
        public string Top_myinfo_link {
            get {
                return ResourceManager.GetString("Top myinfo link", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top no entries; the Full explanation variant follows.
        /// </summary>
        public string Top_no_entries {
            get {
                return ResourceManager.GetString("Top no entries", CultureInfo);
            }
        }

        /// <summary>
        /// Top no entries Full explanation.
        /// </summary>
        public string Top_no_entries_Full_explanation {
            get {
                return ResourceManager.GetString("Top no entries Full explanation", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top personal title.
        /// </summary>
        public string Top_personal_title {
            get {
                return ResourceManager.GetString("Top personal title", CultureInfo);
            }
        }
        
        /// <summary>
        /// The property name turns the apostrophe in Player's into an underscore
        /// (Top_Player_s_position).
        /// </summary>
        public string Top_Player_s_position {
            get {
                // The key Top Player's position is written here with an escaped \', which is a
                // plain apostrophe in the literal.
                return ResourceManager.GetString("Top Player\'s position", CultureInfo);
            }
        }
        
        /// <summary>
        /// Top qualifying game line.
        /// </summary>
        public string Top_qualifying_game_line {
            get {
                return ResourceManager.GetString("Top qualifying game line", CultureInfo);
            }
        }

        /// <summary>
        /// Top weekly.
        /// </summary>
        public string Top_weekly {
            get {
                return ResourceManager.GetString("Top weekly", CultureInfo);
            }
        }

        /// <summary>
        /// Top yearly.
        /// </summary>
        public string Top_yearly {
            get {
                return ResourceManager.GetString("Top yearly", CultureInfo);
            }
        }

        /// <summary>
        /// Whois unknown.
        /// </summary>
        public string Whois_unknown {
            get {
                return ResourceManager.GetString("Whois unknown", CultureInfo);
            }
        }
        
        /// <summary>
        /// Wrong command format.
        /// </summary>
        public string Wrong_command_format {
            get {
                return ResourceManager.GetString("Wrong command format", CultureInfo);
            }
        }
        
        /// <summary>
        /// Your opponent trying to discard a match results; this long key is matched verbatim.
        /// </summary>
        public string Your_opponent_trying_to_discard_a_match_results {
            get {
                return ResourceManager.GetString("Your opponent trying to discard a match results", CultureInfo);
            }
        }
        
        /// <summary>
        /// First of the Push keys. Most come as a Title/Text or Title/Body pair, each half looked
        /// up separately.
        /// </summary>
        public string Push_NewGame_Title {
            get {
                return ResourceManager.GetString("Push NewGame Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push NewGame Text.
        /// </summary>
        public string Push_NewGame_Text {
            get {
                return ResourceManager.GetString("Push NewGame Text", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push GameConfirmed Title.
        /// </summary>
        public string Push_GameConfirmed_Title {
            get {
                return ResourceManager.GetString("Push GameConfirmed Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push GameConfirmed Text.
        /// </summary>
        public string Push_GameConfirmed_Text {
            get {
                return ResourceManager.GetString("Push GameConfirmed Text", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push QualificationPassed Title.
        /// </summary>
        public string Push_QualificationPassed_Title {
            get {
                return ResourceManager.GetString("Push QualificationPassed Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push QualificationPassed Text.
        /// </summary>
        public string Push_QualificationPassed_Text {
            get {
                return ResourceManager.GetString("Push QualificationPassed Text", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key ends in lowercase title, unlike the capitalized Title in neighbouring Push keys;
        /// case-sensitive lookup needs that exact casing.
        /// </summary>
        public string Push_GameDiscarded_title {
            get {
                return ResourceManager.GetString("Push GameDiscarded title", CultureInfo);
            }
        }
        
        /// <summary>
        /// The key ends in lowercase text, matching Push GameDiscarded title.
        /// </summary>
        public string Push_GameDiscarded_text {
            get {
                return ResourceManager.GetString("Push GameDiscarded text", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push GameReverted Title.
        /// </summary>
        public string Push_GameReverted_Title {
            get {
                return ResourceManager.GetString("Push GameReverted Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push GameReverted Text.
        /// </summary>
        public string Push_GameReverted_Text {
            get {
                return ResourceManager.GetString("Push GameReverted Text", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push Reminder Title; this pair uses Body, not Text.
        /// </summary>
        public string Push_Reminder_Title {
            get {
                return ResourceManager.GetString("Push Reminder Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push Reminder Body.
        /// </summary>
        public string Push_Reminder_Body {
            get {
                return ResourceManager.GetString("Push Reminder Body", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveNotification Title; a WeakHand variant of the title follows.
        /// </summary>
        public string Push_InactiveNotification_Title {
            get {
                return ResourceManager.GetString("Push InactiveNotification Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveNotification Title WeakHand.
        /// </summary>
        public string Push_InactiveNotification_Title_WeakHand {
            get {
                return ResourceManager.GetString("Push InactiveNotification Title WeakHand", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveNotification Body.
        /// </summary>
        public string Push_InactiveNotification_Body {
            get {
                return ResourceManager.GetString("Push InactiveNotification Body", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveWarning Title.
        /// </summary>
        public string Push_InactiveWarning_Title {
            get {
                return ResourceManager.GetString("Push InactiveWarning Title", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveWarning Body; its WeakHand variant follows.
        /// </summary>
        public string Push_InactiveWarning_Body {
            get {
                return ResourceManager.GetString("Push InactiveWarning Body", CultureInfo);
            }
        }
        
        /// <summary>
        /// Push InactiveWarning Body WeakHand. Here the WeakHand variant is on the body, while for
        /// InactiveNotification it is on the title.
        /// </summary>
        public string Push_InactiveWarning_Body_WeakHand {
            get {
                return ResourceManager.GetString("Push InactiveWarning Body WeakHand", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Settings Location keys.
        /// </summary>
        public string Settings_Location_not_set {
            get {
                return ResourceManager.GetString("Settings Location not set", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Action Location Ask; it extends the Settings Action sub-group declared earlier.
        /// </summary>
        public string Settings_Action_Location_Ask {
            get {
                return ResourceManager.GetString("Settings Action Location Ask", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location ask message.
        /// </summary>
        public string Settings_Location_ask_message {
            get {
                return ResourceManager.GetString("Settings Location ask message", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location Button Set.
        /// </summary>
        public string Settings_Location_Button_Set {
            get {
                return ResourceManager.GetString("Settings Location Button Set", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location was set.
        /// </summary>
        public string Settings_Location_was_set {
            get {
                return ResourceManager.GetString("Settings Location was set", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Topic ask message.
        /// </summary>
        public string Settings_Topic_ask_message {
            get {
                return ResourceManager.GetString("Settings Topic ask message", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Topic was set.
        /// </summary>
        public string Settings_Topic_was_set {
            get {
                return ResourceManager.GetString("Settings Topic was set", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location changed notify.
        /// </summary>
        public string Settings_Location_changed_notify {
            get {
                return ResourceManager.GetString("Settings Location changed notify", CultureInfo);
            }
        }

        /// <summary>
        /// First of the shift keys: warning, confirm, cancel and cancelled.
        /// </summary>
        public string Settings_Location_shift_warning {
            get {
                return ResourceManager.GetString("Settings Location shift warning", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location shift confirm.
        /// </summary>
        public string Settings_Location_shift_confirm {
            get {
                return ResourceManager.GetString("Settings Location shift confirm", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location shift cancel.
        /// </summary>
        public string Settings_Location_shift_cancel {
            get {
                return ResourceManager.GetString("Settings Location shift cancel", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location shift cancelled; separate from shift cancel.
        /// </summary>
        public string Settings_Location_shift_cancelled {
            get {
                return ResourceManager.GetString("Settings Location shift cancelled", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location coordinate.
        /// </summary>
        public string Settings_Location_coordinate {
            get {
                return ResourceManager.GetString("Settings Location coordinate", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Show keys: message, location and no location.
        /// </summary>
        public string Settings_Location_Show_message {
            get {
                return ResourceManager.GetString("Settings Location Show message", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location Show location.
        /// </summary>
        public string Settings_Location_Show_location {
            get {
                return ResourceManager.GetString("Settings Location Show location", CultureInfo);
            }
        }

        /// <summary>
        /// Settings Location Show no location.
        /// </summary>
        public string Settings_Location_Show_no_location {
            get {
                return ResourceManager.GetString("Settings Location Show no location", CultureInfo);
            }
        }

        /// <summary>
        /// Variant of Top Ask chat; it extends the earlier key with No location.
        /// </summary>
        public string Top_Ask_chat_No_location {
            get {
                return ResourceManager.GetString("Top Ask chat No location", CultureInfo);
            }
        }

        /// <summary>
        /// Top Ask chat Show location.
        /// </summary>
        public string Top_Ask_chat_Show_location {
            get {
                return ResourceManager.GetString("Top Ask chat Show location", CultureInfo);
            }
        }

        /// <summary>
        /// Top Button Location set.
        /// </summary>
        public string Top_Button_Location_set {
            get {
                return ResourceManager.GetString("Top Button Location set", CultureInfo);
            }
        }

        /// <summary>
        /// Top Location Set message.
        /// </summary>
        public string Top_Location_Set_message {
            get {
                return ResourceManager.GetString("Top Location Set message", CultureInfo);
            }
        }

        /// <summary>
        /// Top Location was set; separate from Settings Location was set.
        /// </summary>
        public string Top_Location_was_set {
            get {
                return ResourceManager.GetString("Top Location was set", CultureInfo);
            }
        }

        /// <summary>
        /// The unit label is a lowercase key, km, so each culture table can give its own form.
        /// </summary>
        public string km {
            get {
                return ResourceManager.GetString("km", CultureInfo);
            }
        }

        /// <summary>
        /// LanguageCode comes from the resource table, so the value depends on which culture's
        /// table answers, falling back to the neutral entry when a culture has none.
        /// </summary>
        public string LanguageCode {
            get {
                return ResourceManager.GetString("LanguageCode", CultureInfo);
            }
        }

        /// <summary>
        /// All; a single-word capitalized key.
        /// </summary>
        public string All {
            get {
                return ResourceManager.GetString("All", CultureInfo);
            }
        }

        /// <summary>
        /// Declared apart from the other Broadcast keys near the top of the class.
        /// </summary>
        public string Broadcast_finished {
            get {
                return ResourceManager.GetString("Broadcast finished", CultureInfo);
            }
        }

        /// <summary>
        /// NotFinished is one camel-case word inside the key.
        /// </summary>
        public string Import_Tournament_NotFinished {
            get {
                return ResourceManager.GetString("Import Tournament NotFinished", CultureInfo);
            }
        }

        /// <summary>
        /// Import Tournament exists not finished, with spaces and lowercase words; different from
        /// NotFinished above.
        /// </summary>
        public string Import_Tournament_exists_not_finished {
            get {
                return ResourceManager.GetString("Import Tournament exists not finished", CultureInfo);
            }
        }

        /// <summary>
        /// Import Tournament exception argument.
        /// </summary>
        public string Import_Tournament_exception_argument {
            get {
                return ResourceManager.GetString("Import Tournament exception argument", CultureInfo);
            }
        }

        /// <summary>
        /// Import Tournament timeout.
        /// </summary>
        public string Import_Tournament_timeout {
            get {
                return ResourceManager.GetString("Import Tournament timeout", CultureInfo);
            }
        }

        /// <summary>
        /// Delay excuse.
        /// </summary>
        public string Delay_excuse {
            get {
                return ResourceManager.GetString("Delay excuse", CultureInfo);
            }
        }

        /// <summary>
        /// Command failed retry.
        /// </summary>
        public string Command_failed_retry {
            get {
                return ResourceManager.GetString("Command failed retry", CultureInfo);
            }
        }

        /// <summary>
        /// Dialog Change Hand Hint, with capitals on Change, Hand and Hint.
        /// </summary>
        public string Dialog_Change_Hand_Hint {
            get {
                return ResourceManager.GetString("Dialog Change Hand Hint", CultureInfo);
            }
        }

        /// <summary>
        /// Dialog hand type changed, all lowercase after the prefix.
        /// </summary>
        public string Dialog_hand_type_changed {
            get {
                return ResourceManager.GetString("Dialog hand type changed", CultureInfo);
            }
        }

        /// <summary>
        /// Label main hand; the weak hand label follows.
        /// </summary>
        public string Label_main_hand {
            get {
                return ResourceManager.GetString("Label main hand", CultureInfo);
            }
        }

        /// <summary>
        /// Label weak hand.
        /// </summary>
        public string Label_weak_hand {
            get {
                return ResourceManager.GetString("Label weak hand", CultureInfo);
            }
        }

        /// <summary>
        /// Weak hand Note; capital N in Note.
        /// </summary>
        public string Weak_hand_Note {
            get {
                return ResourceManager.GetString("Weak hand Note", CultureInfo);
            }
        }

        /// <summary>
        /// Hand Side Left; paired with Hand Side Right.
        /// </summary>
        public string Hand_Side_Left {
            get {
                return ResourceManager.GetString("Hand Side Left", CultureInfo);
            }
        }

        /// <summary>
        /// Hand Side Right.
        /// </summary>
        public string Hand_Side_Right {
            get {
                return ResourceManager.GetString("Hand Side Right", CultureInfo);
            }
        }

        /// <summary>
        /// Language Pl; it extends the Language keys declared earlier.
        /// </summary>
        public string Language_Pl {
            get {
                return ResourceManager.GetString("Language Pl", CultureInfo);
            }
        }

        /// <summary>
        /// Language Ka.
        /// </summary>
        public string Language_Ka {
            get {
                return ResourceManager.GetString("Language Ka", CultureInfo);
            }
        }
        
        /// <summary>
        /// Exception log; the repeatable variant is declared further down.
        /// </summary>
        public string Exception_log {
            get {
                return ResourceManager.GetString("Exception log", CultureInfo);
            }
        }
        
        /// <summary>
        /// SystemStatus text.
        /// </summary>
        public string SystemStatus_text {
            get {
                return ResourceManager.GetString("SystemStatus text", CultureInfo);
            }
        }
        
        /// <summary>
        /// NotifySendMessage Telegram.
        /// </summary>
        public string NotifySendMessage_Telegram {
            get {
                return ResourceManager.GetString("NotifySendMessage Telegram", CultureInfo);
            }
        }

        /// <summary>
        /// This notification has only a Title key in this class.
        /// </summary>
        public string Push_NewMessageNotification_Title {
            get {
                return ResourceManager.GetString("Push NewMessageNotification Title", CultureInfo);
            }
        }

        /// <summary>
        /// Exception repeatable log.
        /// </summary>
        public string Exception_repeatable_log {
            get {
                return ResourceManager.GetString("Exception repeatable log", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Email keys, which come as Subject/Body pairs.
        /// </summary>
        public string Email_AccountRemoval_ToAdmin_Subject {
            get {
                return ResourceManager.GetString("Email AccountRemoval ToAdmin Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email AccountRemoval ToAdmin Body.
        /// </summary>
        public string Email_AccountRemoval_ToAdmin_Body {
            get {
                return ResourceManager.GetString("Email AccountRemoval ToAdmin Body", CultureInfo);
            }
        }

        /// <summary>
        /// Email PasswordReset Subject.
        /// </summary>
        public string Email_PasswordReset_Subject {
            get {
                return ResourceManager.GetString("Email PasswordReset Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email PasswordReset Body.
        /// </summary>
        public string Email_PasswordReset_Body {
            get {
                return ResourceManager.GetString("Email PasswordReset Body", CultureInfo);
            }
        }

        /// <summary>
        /// Email EmailConfirmation Subject.
        /// </summary>
        public string Email_EmailConfirmation_Subject {
            get {
                return ResourceManager.GetString("Email EmailConfirmation Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email EmailConfirmation Body.
        /// </summary>
        public string Email_EmailConfirmation_Body {
            get {
                return ResourceManager.GetString("Email EmailConfirmation Body", CultureInfo);
            }
        }

        /// <summary>
        /// Email EmailChange Subject.
        /// </summary>
        public string Email_EmailChange_Subject {
            get {
                return ResourceManager.GetString("Email EmailChange Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email EmailChange Body.
        /// </summary>
        public string Email_EmailChange_Body {
            get {
                return ResourceManager.GetString("Email EmailChange Body", CultureInfo);
            }
        }

        /// <summary>
        /// The key itself contains an underscore, TOPIC_CLOSED, so in this property name some
        /// underscores stand for spaces in the key and one was already in it.
        /// </summary>
        public string Chat_bot_linked_with_TOPIC_CLOSED {
            get {
                return ResourceManager.GetString("Chat bot linked with TOPIC_CLOSED", CultureInfo);
            }
        }

        /// <summary>
        /// Help change language; declared apart from the other Help keys.
        /// </summary>
        public string Help_change_language {
            get {
                return ResourceManager.GetString("Help change language", CultureInfo);
            }
        }

        /// <summary>
        /// First of the five Tournament Status keys: Draft, Registration, Active, Finished and
        /// Cancelled.
        /// </summary>
        public string Tournament_Status_Draft {
            get {
                return ResourceManager.GetString("Tournament Status Draft", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Status Registration.
        /// </summary>
        public string Tournament_Status_Registration {
            get {
                return ResourceManager.GetString("Tournament Status Registration", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Status Active.
        /// </summary>
        public string Tournament_Status_Active {
            get {
                return ResourceManager.GetString("Tournament Status Active", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Status Finished.
        /// </summary>
        public string Tournament_Status_Finished {
            get {
                return ResourceManager.GetString("Tournament Status Finished", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Status Cancelled.
        /// </summary>
        public string Tournament_Status_Cancelled {
            get {
                return ResourceManager.GetString("Tournament Status Cancelled", CultureInfo);
            }
        }

        /// <summary>
        /// First of the eight Tournament Type keys; each type name is one camel-case word.
        /// </summary>
        public string Tournament_Type_RoundRobin {
            get {
                return ResourceManager.GetString("Tournament Type RoundRobin", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type SingleElimination.
        /// </summary>
        public string Tournament_Type_SingleElimination {
            get {
                return ResourceManager.GetString("Tournament Type SingleElimination", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type Mixed.
        /// </summary>
        public string Tournament_Type_Mixed {
            get {
                return ResourceManager.GetString("Tournament Type Mixed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type League.
        /// </summary>
        public string Tournament_Type_League {
            get {
                return ResourceManager.GetString("Tournament Type League", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type DoubleRoundRobin.
        /// </summary>
        public string Tournament_Type_DoubleRoundRobin {
            get {
                return ResourceManager.GetString("Tournament Type DoubleRoundRobin", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type ConsolationShort.
        /// </summary>
        public string Tournament_Type_ConsolationShort {
            get {
                return ResourceManager.GetString("Tournament Type ConsolationShort", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type ConsolationLong.
        /// </summary>
        public string Tournament_Type_ConsolationLong {
            get {
                return ResourceManager.GetString("Tournament Type ConsolationLong", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Type ConsolationMixed.
        /// </summary>
        public string Tournament_Type_ConsolationMixed {
            get {
                return ResourceManager.GetString("Tournament Type ConsolationMixed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Not Found, with every word capitalized.
        /// </summary>
        public string Tournament_Not_Found {
            get {
                return ResourceManager.GetString("Tournament Not Found", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Info keys.
        /// </summary>
        public string Tournament_Info_Status {
            get {
                return ResourceManager.GetString("Tournament Info Status", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Type.
        /// </summary>
        public string Tournament_Info_Type {
            get {
                return ResourceManager.GetString("Tournament Info Type", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Sets.
        /// </summary>
        public string Tournament_Info_Sets {
            get {
                return ResourceManager.GetString("Tournament Info Sets", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Participants.
        /// </summary>
        public string Tournament_Info_Participants {
            get {
                return ResourceManager.GetString("Tournament Info Participants", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Matches.
        /// </summary>
        public string Tournament_Info_Matches {
            get {
                return ResourceManager.GetString("Tournament Info Matches", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Start.
        /// </summary>
        public string Tournament_Info_Start {
            get {
                return ResourceManager.GetString("Tournament Info Start", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Place.
        /// </summary>
        public string Tournament_Info_Place {
            get {
                return ResourceManager.GetString("Tournament Info Place", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Info Fee.
        /// </summary>
        public string Tournament_Info_Fee {
            get {
                return ResourceManager.GetString("Tournament Info Fee", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Create keys.
        /// </summary>
        public string Tournament_Create_Not_Enough_Data {
            get {
                return ResourceManager.GetString("Tournament Create Not Enough Data", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Create Success.
        /// </summary>
        public string Tournament_Create_Success {
            get {
                return ResourceManager.GetString("Tournament Create Success", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Create Ask Name.
        /// </summary>
        public string Tournament_Create_Ask_Name {
            get {
                return ResourceManager.GetString("Tournament Create Ask Name", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Create Ask Type.
        /// </summary>
        public string Tournament_Create_Ask_Type {
            get {
                return ResourceManager.GetString("Tournament Create Ask Type", CultureInfo);
            }
        }

        /// <summary>
        /// OneDay is one camel-case word inside the key.
        /// </summary>
        public string Tournament_Create_Ask_OneDay {
            get {
                return ResourceManager.GetString("Tournament Create Ask OneDay", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Create Ask Sets.
        /// </summary>
        public string Tournament_Create_Ask_Sets {
            get {
                return ResourceManager.GetString("Tournament Create Ask Sets", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Command Help.
        /// </summary>
        public string Tournament_Command_Help {
            get {
                return ResourceManager.GetString("Tournament Command Help", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Start keys.
        /// </summary>
        public string Tournament_Start_Not_Enough_Data {
            get {
                return ResourceManager.GetString("Tournament Start Not Enough Data", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Organizer Only.
        /// </summary>
        public string Tournament_Start_Organizer_Only {
            get {
                return ResourceManager.GetString("Tournament Start Organizer Only", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Success.
        /// </summary>
        public string Tournament_Start_Success {
            get {
                return ResourceManager.GetString("Tournament Start Success", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Invalid Status.
        /// </summary>
        public string Tournament_Start_Invalid_Status {
            get {
                return ResourceManager.GetString("Tournament Start Invalid Status", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Not Enough Participants.
        /// </summary>
        public string Tournament_Start_Not_Enough_Participants {
            get {
                return ResourceManager.GetString("Tournament Start Not Enough Participants", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Failed.
        /// </summary>
        public string Tournament_Start_Failed {
            get {
                return ResourceManager.GetString("Tournament Start Failed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Ask Id.
        /// </summary>
        public string Tournament_Start_Ask_Id {
            get {
                return ResourceManager.GetString("Tournament Start Ask Id", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Start Ask Tables.
        /// </summary>
        public string Tournament_Start_Ask_Tables {
            get {
                return ResourceManager.GetString("Tournament Start Ask Tables", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Submit keys.
        /// </summary>
        public string Tournament_Submit_Not_Enough_Data {
            get {
                return ResourceManager.GetString("Tournament Submit Not Enough Data", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Match Not Found.
        /// </summary>
        public string Tournament_Submit_Match_Not_Found {
            get {
                return ResourceManager.GetString("Tournament Submit Match Not Found", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Confirmed.
        /// </summary>
        public string Tournament_Submit_Confirmed {
            get {
                return ResourceManager.GetString("Tournament Submit Confirmed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Pending.
        /// </summary>
        public string Tournament_Submit_Pending {
            get {
                return ResourceManager.GetString("Tournament Submit Pending", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Not Active.
        /// </summary>
        public string Tournament_Submit_Not_Active {
            get {
                return ResourceManager.GetString("Tournament Submit Not Active", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Organizer Only.
        /// </summary>
        public string Tournament_Submit_Organizer_Only {
            get {
                return ResourceManager.GetString("Tournament Submit Organizer Only", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Not Participant.
        /// </summary>
        public string Tournament_Submit_Not_Participant {
            get {
                return ResourceManager.GetString("Tournament Submit Not Participant", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Already Completed.
        /// </summary>
        public string Tournament_Submit_Already_Completed {
            get {
                return ResourceManager.GetString("Tournament Submit Already Completed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Not Started.
        /// </summary>
        public string Tournament_Submit_Not_Started {
            get {
                return ResourceManager.GetString("Tournament Submit Not Started", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Failed.
        /// </summary>
        public string Tournament_Submit_Failed {
            get {
                return ResourceManager.GetString("Tournament Submit Failed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Ask Match Id.
        /// </summary>
        public string Tournament_Submit_Ask_Match_Id {
            get {
                return ResourceManager.GetString("Tournament Submit Ask Match Id", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Submit Ask Score.
        /// </summary>
        public string Tournament_Submit_Ask_Score {
            get {
                return ResourceManager.GetString("Tournament Submit Ask Score", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Announcement keys.
        /// </summary>
        public string Tournament_Announcement_Header {
            get {
                return ResourceManager.GetString("Tournament Announcement Header", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Started.
        /// </summary>
        public string Tournament_Announcement_Started {
            get {
                return ResourceManager.GetString("Tournament Announcement Started", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Format Note.
        /// </summary>
        public string Tournament_Announcement_Format_Note {
            get {
                return ResourceManager.GetString("Tournament Announcement Format Note", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Cancelled.
        /// </summary>
        public string Tournament_Announcement_Cancelled {
            get {
                return ResourceManager.GetString("Tournament Announcement Cancelled", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Participants.
        /// </summary>
        public string Tournament_Announcement_Participants {
            get {
                return ResourceManager.GetString("Tournament Announcement Participants", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Link.
        /// </summary>
        public string Tournament_Announcement_Link {
            get {
                return ResourceManager.GetString("Tournament Announcement Link", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Announcement Button Register.
        /// </summary>
        public string Tournament_Announcement_Button_Register {
            get {
                return ResourceManager.GetString("Tournament Announcement Button Register", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Completed keys.
        /// </summary>
        public string Tournament_Completed_Header {
            get {
                return ResourceManager.GetString("Tournament Completed Header", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Completed Games.
        /// </summary>
        public string Tournament_Completed_Games {
            get {
                return ResourceManager.GetString("Tournament Completed Games", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Completed Standings.
        /// </summary>
        public string Tournament_Completed_Standings {
            get {
                return ResourceManager.GetString("Tournament Completed Standings", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Completed PM.
        /// </summary>
        public string Tournament_Completed_PM {
            get {
                return ResourceManager.GetString("Tournament Completed PM", CultureInfo);
            }
        }

        /// <summary>
        /// The Chat/PM pair is split into two keys, each resolved separately.
        /// </summary>
        public string Tournament_Score_Corrected_Chat {
            get {
                return ResourceManager.GetString("Tournament Score Corrected Chat", CultureInfo);
            }
        }

        /// <summary>
        /// PM variant of the score-corrected key.
        /// </summary>
        public string Tournament_Score_Corrected_PM {
            get {
                return ResourceManager.GetString("Tournament Score Corrected PM", CultureInfo);
            }
        }

        /// <summary>
        /// Chat variant of the game-cancelled key, in the same pairing as Score Corrected.
        /// </summary>
        public string Tournament_Game_Cancelled_Chat {
            get {
                return ResourceManager.GetString("Tournament Game Cancelled Chat", CultureInfo);
            }
        }

        /// <summary>
        /// PM variant of the game-cancelled key.
        /// </summary>
        public string Tournament_Game_Cancelled_PM {
            get {
                return ResourceManager.GetString("Tournament Game Cancelled PM", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Register keys.
        /// </summary>
        public string Tournament_Register_Success {
            get {
                return ResourceManager.GetString("Tournament Register Success", CultureInfo);
            }
        }

        /// <summary>
        /// NotFound is one word in this key, unlike Tournament Not Found and Tournament Submit
        /// Match Not Found, where it is two.
        /// </summary>
        public string Tournament_Register_NotFound {
            get {
                return ResourceManager.GetString("Tournament Register NotFound", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Register Closed.
        /// </summary>
        public string Tournament_Register_Closed {
            get {
                return ResourceManager.GetString("Tournament Register Closed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Register Already.
        /// </summary>
        public string Tournament_Register_Already {
            get {
                return ResourceManager.GetString("Tournament Register Already", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Register Removed.
        /// </summary>
        public string Tournament_Register_Removed {
            get {
                return ResourceManager.GetString("Tournament Register Removed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Register Full.
        /// </summary>
        public string Tournament_Register_Full {
            get {
                return ResourceManager.GetString("Tournament Register Full", CultureInfo);
            }
        }

        /// <summary>
        /// RatingNotEligible is one camel-case word in the key.
        /// </summary>
        public string Tournament_Register_RatingNotEligible {
            get {
                return ResourceManager.GetString("Tournament Register RatingNotEligible", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Register Failed.
        /// </summary>
        public string Tournament_Register_Failed {
            get {
                return ResourceManager.GetString("Tournament Register Failed", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Confirm keys; separate from the Tournament Match Confirm group
        /// at the end of the class.
        /// </summary>
        public string Tournament_Confirm_Button {
            get {
                return ResourceManager.GetString("Tournament Confirm Button", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Confirm Success.
        /// </summary>
        public string Tournament_Confirm_Success {
            get {
                return ResourceManager.GetString("Tournament Confirm Success", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Confirm NotFound.
        /// </summary>
        public string Tournament_Confirm_NotFound {
            get {
                return ResourceManager.GetString("Tournament Confirm NotFound", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Confirm Already.
        /// </summary>
        public string Tournament_Confirm_Already {
            get {
                return ResourceManager.GetString("Tournament Confirm Already", CultureInfo);
            }
        }

        /// <summary>
        /// InvalidStatus is one word here, while Tournament Start Invalid Status splits it in two.
        /// </summary>
        public string Tournament_Confirm_InvalidStatus {
            get {
                return ResourceManager.GetString("Tournament Confirm InvalidStatus", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Confirm Failed.
        /// </summary>
        public string Tournament_Confirm_Failed {
            get {
                return ResourceManager.GetString("Tournament Confirm Failed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Invited Telegram.
        /// </summary>
        public string Tournament_Invited_Telegram {
            get {
                return ResourceManager.GetString("Tournament Invited Telegram", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Registered Telegram.
        /// </summary>
        public string Tournament_Registered_Telegram {
            get {
                return ResourceManager.GetString("Tournament Registered Telegram", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Push Tournament keys.
        /// </summary>
        public string Push_TournamentInvited_Title {
            get {
                return ResourceManager.GetString("Push TournamentInvited Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentInvited Body.
        /// </summary>
        public string Push_TournamentInvited_Body {
            get {
                return ResourceManager.GetString("Push TournamentInvited Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentRegistered Title.
        /// </summary>
        public string Push_TournamentRegistered_Title {
            get {
                return ResourceManager.GetString("Push TournamentRegistered Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentRegistered Body.
        /// </summary>
        public string Push_TournamentRegistered_Body {
            get {
                return ResourceManager.GetString("Push TournamentRegistered Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerAssigned Title; two Body variants follow.
        /// </summary>
        public string Push_TournamentCoOrganizerAssigned_Title {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerAssigned Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerAssigned Body.
        /// </summary>
        public string Push_TournamentCoOrganizerAssigned_Body {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerAssigned Body", CultureInfo);
            }
        }

        /// <summary>
        /// CanFinish variant of the assigned body.
        /// </summary>
        public string Push_TournamentCoOrganizerAssigned_CanFinish_Body {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerAssigned CanFinish Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerRemoved Title.
        /// </summary>
        public string Push_TournamentCoOrganizerRemoved_Title {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerRemoved Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerRemoved Body.
        /// </summary>
        public string Push_TournamentCoOrganizerRemoved_Body {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerRemoved Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerRightChanged Title; CanFinish and NoFinish body variants
        /// follow.
        /// </summary>
        public string Push_TournamentCoOrganizerRightChanged_Title {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerRightChanged Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerRightChanged CanFinish Body.
        /// </summary>
        public string Push_TournamentCoOrganizerRightChanged_CanFinish_Body {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerRightChanged CanFinish Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCoOrganizerRightChanged NoFinish Body.
        /// </summary>
        public string Push_TournamentCoOrganizerRightChanged_NoFinish_Body {
            get {
                return ResourceManager.GetString("Push TournamentCoOrganizerRightChanged NoFinish Body", CultureInfo);
            }
        }

        /// <summary>
        /// Rttf is capitalized only on its first letter here, unlike RTTF in the Settings profile
        /// keys.
        /// </summary>
        public string Rttf_Linked_By_Organizer_Telegram {
            get {
                return ResourceManager.GetString("Rttf Linked By Organizer Telegram", CultureInfo);
            }
        }

        /// <summary>
        /// Push RttfProfileLinked Title.
        /// </summary>
        public string Push_RttfProfileLinked_Title {
            get {
                return ResourceManager.GetString("Push RttfProfileLinked Title", CultureInfo);
            }
        }

        /// <summary>
        /// Push RttfProfileLinked Body.
        /// </summary>
        public string Push_RttfProfileLinked_Body {
            get {
                return ResourceManager.GetString("Push RttfProfileLinked Body", CultureInfo);
            }
        }

        /// <summary>
        /// This group of Push Tournament keys has Body entries only.
        /// </summary>
        public string Push_TournamentMatchCall_Body {
            get {
                return ResourceManager.GetString("Push TournamentMatchCall Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentMatchCall OpponentWeakHand.
        /// </summary>
        public string Push_TournamentMatchCall_OpponentWeakHand {
            get {
                return ResourceManager.GetString("Push TournamentMatchCall OpponentWeakHand", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentTableFree Body.
        /// </summary>
        public string Push_TournamentTableFree_Body {
            get {
                return ResourceManager.GetString("Push TournamentTableFree Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentMatchStarted Body.
        /// </summary>
        public string Push_TournamentMatchStarted_Body {
            get {
                return ResourceManager.GetString("Push TournamentMatchStarted Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentMatchCompleted Body.
        /// </summary>
        public string Push_TournamentMatchCompleted_Body {
            get {
                return ResourceManager.GetString("Push TournamentMatchCompleted Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentNoShow Body.
        /// </summary>
        public string Push_TournamentNoShow_Body {
            get {
                return ResourceManager.GetString("Push TournamentNoShow Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentFinished Body.
        /// </summary>
        public string Push_TournamentFinished_Body {
            get {
                return ResourceManager.GetString("Push TournamentFinished Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentParticipationReset Body.
        /// </summary>
        public string Push_TournamentParticipationReset_Body {
            get {
                return ResourceManager.GetString("Push TournamentParticipationReset Body", CultureInfo);
            }
        }

        /// <summary>
        /// Push TournamentCancelled Body.
        /// </summary>
        public string Push_TournamentCancelled_Body {
            get {
                return ResourceManager.GetString("Push TournamentCancelled Body", CultureInfo);
            }
        }

        /// <summary>
        /// Email TournamentInvited Subject.
        /// </summary>
        public string Email_TournamentInvited_Subject {
            get {
                return ResourceManager.GetString("Email TournamentInvited Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email TournamentInvited Body.
        /// </summary>
        public string Email_TournamentInvited_Body {
            get {
                return ResourceManager.GetString("Email TournamentInvited Body", CultureInfo);
            }
        }

        /// <summary>
        /// Email TournamentRegistered Subject.
        /// </summary>
        public string Email_TournamentRegistered_Subject {
            get {
                return ResourceManager.GetString("Email TournamentRegistered Subject", CultureInfo);
            }
        }

        /// <summary>
        /// Email TournamentRegistered Body.
        /// </summary>
        public string Email_TournamentRegistered_Body {
            get {
                return ResourceManager.GetString("Email TournamentRegistered Body", CultureInfo);
            }
        }

        /// <summary>
        /// Chat bot linked; shorter than Chat bot successfully linked and a separate entry.
        /// </summary>
        public string Chat_bot_linked {
            get {
                return ResourceManager.GetString("Chat bot linked", CultureInfo);
            }
        }

        /// <summary>
        /// First of the GuestLink keys.
        /// </summary>
        public string GuestLink_Deadline {
            get {
                return ResourceManager.GetString("GuestLink Deadline", CultureInfo);
            }
        }

        /// <summary>
        /// GuestLink Outcome Transfer.
        /// </summary>
        public string GuestLink_Outcome_Transfer {
            get {
                return ResourceManager.GetString("GuestLink Outcome Transfer", CultureInfo);
            }
        }

        /// <summary>
        /// GuestLink Outcome Append.
        /// </summary>
        public string GuestLink_Outcome_Append {
            get {
                return ResourceManager.GetString("GuestLink Outcome Append", CultureInfo);
            }
        }

        /// <summary>
        /// GuestLink Outcome Replace.
        /// </summary>
        public string GuestLink_Outcome_Replace {
            get {
                return ResourceManager.GetString("GuestLink Outcome Replace", CultureInfo);
            }
        }

        /// <summary>
        /// AutoConfirm variant of Reminder last warning.
        /// </summary>
        public string Reminder_last_warning_AutoConfirm {
            get {
                return ResourceManager.GetString("Reminder last warning AutoConfirm", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Calendar keys.
        /// </summary>
        public string Tournament_Calendar_Basis_Calculated {
            get {
                return ResourceManager.GetString("Tournament Calendar Basis Calculated", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Basis MultiDay.
        /// </summary>
        public string Tournament_Calendar_Basis_MultiDay {
            get {
                return ResourceManager.GetString("Tournament Calendar Basis MultiDay", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Basis NoFormat.
        /// </summary>
        public string Tournament_Calendar_Basis_NoFormat {
            get {
                return ResourceManager.GetString("Tournament Calendar Basis NoFormat", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Basis NoLimit.
        /// </summary>
        public string Tournament_Calendar_Basis_NoLimit {
            get {
                return ResourceManager.GetString("Tournament Calendar Basis NoLimit", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Description End.
        /// </summary>
        public string Tournament_Calendar_Description_End {
            get {
                return ResourceManager.GetString("Tournament Calendar Description End", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Description Fee.
        /// </summary>
        public string Tournament_Calendar_Description_Fee {
            get {
                return ResourceManager.GetString("Tournament Calendar Description Fee", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Calendar Description Page.
        /// </summary>
        public string Tournament_Calendar_Description_Page {
            get {
                return ResourceManager.GetString("Tournament Calendar Description Page", CultureInfo);
            }
        }

        /// <summary>
        /// The digit ends the key text, Tournament Ladder AutoConfirm 1, with a space before it.
        /// </summary>
        public string Tournament_Ladder_AutoConfirm_1 {
            get {
                return ResourceManager.GetString("Tournament Ladder AutoConfirm 1", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder AutoConfirm 3.
        /// </summary>
        public string Tournament_Ladder_AutoConfirm_3 {
            get {
                return ResourceManager.GetString("Tournament Ladder AutoConfirm 3", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder AutoConfirm Off.
        /// </summary>
        public string Tournament_Ladder_AutoConfirm_Off {
            get {
                return ResourceManager.GetString("Tournament Ladder AutoConfirm Off", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder Card Decided.
        /// </summary>
        public string Tournament_Ladder_Card_Decided {
            get {
                return ResourceManager.GetString("Tournament Ladder Card Decided", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder Card Failed.
        /// </summary>
        public string Tournament_Ladder_Card_Failed {
            get {
                return ResourceManager.GetString("Tournament Ladder Card Failed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder Card Rejected.
        /// </summary>
        public string Tournament_Ladder_Card_Rejected {
            get {
                return ResourceManager.GetString("Tournament Ladder Card Rejected", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder RejectReason Duplicate.
        /// </summary>
        public string Tournament_Ladder_RejectReason_Duplicate {
            get {
                return ResourceManager.GetString("Tournament Ladder RejectReason Duplicate", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder RejectReason NotPlayed.
        /// </summary>
        public string Tournament_Ladder_RejectReason_NotPlayed {
            get {
                return ResourceManager.GetString("Tournament Ladder RejectReason NotPlayed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Ladder RejectReason WrongScore.
        /// </summary>
        public string Tournament_Ladder_RejectReason_WrongScore {
            get {
                return ResourceManager.GetString("Tournament Ladder RejectReason WrongScore", CultureInfo);
            }
        }

        /// <summary>
        /// First of the Tournament Match Confirm keys. It differs from Tournament Confirm Already
        /// by the word Match, so the two are separate entries.
        /// </summary>
        public string Tournament_Match_Confirm_Already {
            get {
                return ResourceManager.GetString("Tournament Match Confirm Already", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Match Confirm Failed.
        /// </summary>
        public string Tournament_Match_Confirm_Failed {
            get {
                return ResourceManager.GetString("Tournament Match Confirm Failed", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Match Confirm Forbidden.
        /// </summary>
        public string Tournament_Match_Confirm_Forbidden {
            get {
                return ResourceManager.GetString("Tournament Match Confirm Forbidden", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Match Confirm NotFound.
        /// </summary>
        public string Tournament_Match_Confirm_NotFound {
            get {
                return ResourceManager.GetString("Tournament Match Confirm NotFound", CultureInfo);
            }
        }

        /// <summary>
        /// Tournament Match Confirm Processing, the last key in the class.
        /// </summary>
        public string Tournament_Match_Confirm_Processing {
            get {
                return ResourceManager.GetString("Tournament Match Confirm Processing", CultureInfo);
            }
        }
    }
}
