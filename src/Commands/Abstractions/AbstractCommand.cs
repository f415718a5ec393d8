/*
 * Base for bot commands: a caller fills in context through the chainable With* methods, lets
 * ParseMessageAsync refine or reject the command, then calls ExecuteAsync. Each context getter
 * throws ArgumentNullException when its With* call was skipped, so a command may read only what
 * its caller supplied. Culture starts invariant, and WithCultureInfo and WithPlayer both overwrite
 * it, so whichever runs last wins. InitializeAction copies that culture onto an action before use.
 * AbstractCommandModel carries the command text shared by command data models.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Telegram.Bot;
using Telegram.Bot.Types;
using ALDENO.Actions.Abstractions;
using ALDENO.Configuration;
using ALDENO.Core;
using ALDENO.DataProviders.Models;
using ALDENO.Helpers;

namespace ALDENO.Commands.Abstractions;

public abstract class AbstractCommand
{
    private Message? _message;
    private CallbackQuery? _callbackQuery;
    private InlineQuery? _inlineQuery;
    private BotSettings? _botSettings;
    private PlayerModel? _player;
    private ITelegramBotClient? _botClient;
    internal CultureInfo _cultureInfo = CultureInfo.InvariantCulture;

    public abstract Task ExecuteAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Text for the answer to a callback whose command failed; null means there is no specific
    /// message.
    /// </summary>
    internal virtual Task<string?> GetFailureAnswerAsync(CancellationToken cancellationToken)
    {
        return Task.FromResult<string?>(null);
    }

    /// <summary>
    /// There is no lazy loading: reading a context property before its With* setter ran throws,
    /// using the backing field's name as the parameter name.
    /// </summary>
    internal Message Message => _message ??
                                throw new ArgumentNullException(paramName: nameof(_message));
    internal CallbackQuery CallbackQuery => _callbackQuery ??
                                            throw new ArgumentNullException(paramName: nameof(_callbackQuery));
    internal InlineQuery InlineQuery => _inlineQuery ??
                                        throw new ArgumentNullException(paramName: nameof(_inlineQuery));

    internal BotSettings BotSettings => _botSettings ??
                                        throw new ArgumentNullException(paramName: nameof(_botSettings));
    internal PlayerModel Player => _player ??
                                   throw new ArgumentNullException(paramName: nameof(_player));
    internal ITelegramBotClient BotClient => _botClient ??
                                             throw new ArgumentNullException(paramName: nameof(_botClient));

    internal AbstractCommand WithBotSettings(BotSettings botSettings)
    {
        _botSettings = botSettings;
        return this;
    }

    internal AbstractCommand WithBotClient(ITelegramBotClient retryBotClient)
    {
        _botClient = retryBotClient;
        return this;
    }

    internal AbstractCommand WithMessage(Message message)
    {
        _message = message;
        return this;
    }

    internal AbstractCommand WithCallbackQuery(CallbackQuery callbackQuery)
    {
        _callbackQuery = callbackQuery;
        return this;
    }

    internal AbstractCommand WithInlineQuery(InlineQuery inlineQuery)
    {
        _inlineQuery = inlineQuery;
        return this;
    }

    internal virtual AbstractCommand ParseMessage()
    {
        return this;
    }

    internal virtual Task<AbstractCommand?> ParseMessageAsync()
    {
        // Wraps the synchronous parse. Overrides may return null to reject the message, as
        // RatingImportCommand does when no /import command is found.
        return Task.FromResult(ParseMessage())!;
    }

    internal AbstractCommand WithCultureInfo(CultureInfo cultureInfo)
    {
        _cultureInfo = cultureInfo;
        return this;
    }

    internal AbstractCommand WithPlayer(PlayerModel player)
    {
        _player = player;
        // Replaces any culture set earlier through WithCultureInfo with one derived from the
        // player and the configured language code.
        _cultureInfo = CultureInfoHelper.GetCultureInfo(player, AldenoConfiguration.LanguageCode);
        return this;
    }

    internal T InitializeAction<T>(T action)
        where T: IAldenoAction
    {
        // Sets the culture on the given instance and returns that same instance, so a call can
        // chain straight onto the action.
        action.CurrentCultureInfo = _cultureInfo;

        return action;
    }

    /// <summary>
    /// Stays true unless a command clears it; several commands clear it only after their action
    /// completes.
    /// </summary>
    public virtual bool LogChatLastMessage { get; internal set; } = true;
}

public abstract class AbstractCommandModel
{
    public string? Command { get; set; }
    public int? DialogRespondId { get; set; }
    
    /// <summary>
    /// Lets the compiler treat Command as non-null after IsFull returns true. Overrides can require
    /// further fields.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Command))]
    public virtual bool IsFull()
    {
        return Command != null;
    }
}
