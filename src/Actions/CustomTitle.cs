/*
 * Sets a Telegram chat member tag showing a player's highest rating among the configured rating
 * hand types, but only in group chats where the bot holds suitable admin rights. Both
 * UpdateCustomTitleAsync overloads first check permission through a cached per-chat value. When
 * the cache needs that value, it is computed by asking Telegram for the bot's own membership.
 * Updates within one chat run one at a time under a semaphore taken from a concurrent dictionary
 * keyed by chat id. A tag is skipped when the cache reports the same title for that user, and a
 * failed Telegram call resets the cached title for the user.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using Telegram.Bot;
using Telegram.Bot.Types;
using Telegram.Bot.Types.Enums;
using ALDENO.Actions.Abstractions;
using ALDENO.Cache;
using ALDENO.Core;
using ALDENO.DataProviders.Abstractions;
using ALDENO.DataProviders.Models;
using ALDENO.Exceptions;
using ALDENO.Extensions;
using ALDENO.Helpers;
using ALDENO.Services.Abstractions;
using ALDENO.Translations;

namespace ALDENO.Actions;

public class CustomTitle
{
  private readonly ILogger<CustomTitle> _logger;
  private readonly ITelegramBotClient _botClient;
  private readonly IPlayerService _playerService;
  private readonly ICacheProvider _cache;
  private readonly BotSettings _botSettings;
  /// <summary>
  /// One semaphore per chat id, created on demand and removed again once no caller holds it.
  /// </summary>
  private readonly ConcurrentDictionary<long, SemaphoreSlim> _locks;

  public CustomTitle(ILogger<CustomTitle> logger,
    ITelegramBotClient _botClient,
    ICacheProvider cache,
    IPlayerService _playerService,
    BotSettings botSettings)
  {
    this._botClient = _botClient;
    this._playerService = _playerService;
    _logger = logger;
    _cache = cache;
    _botSettings = botSettings;
    _locks = new ConcurrentDictionary<long, SemaphoreSlim>();
  }

  /// <summary>
  /// Returns false for a null chat id, a chat where tags are not allowed, or an unknown player;
  /// otherwise delegates to the PlayerModel overload, which repeats the permission check.
  /// </summary>
  public virtual async Task<bool> UpdateCustomTitleAsync(long? chatId, int playerId, CancellationToken cancellationToken)
  {
    // Checking permission before loading the player avoids a player lookup in private chats and
    // unpermitted groups.
    if (chatId == null || !await IsCustomTitleAllowedAsync(chatId.Value, cancellationToken))
      return false;

    var player = await _playerService.GetPlayerAsync(playerId);

    if (player == null)
    {
      _logger.LogWarning($"Player {playerId} not found, unable to set a member tag.");
      return false;
    }

    return await UpdateCustomTitleAsync(chatId.Value, player, cancellationToken);
  }

  public virtual async Task<bool> UpdateCustomTitleAsync(long chatId, PlayerModel player, CancellationToken cancellationToken)
  {
    if (!await IsCustomTitleAllowedAsync(chatId, cancellationToken))
      return false;

    // The tag is set per Telegram user, so a player without a Telegram user id cannot be tagged.
    if (player.TelegramUserId == null)
    {
      _logger.LogError($"Player {player} has no TelegramUserId!");
      return false;
    }

    // SemaphoreSlim(1, 1) lets one update per chat run at a time, while different chats proceed in
    // parallel.
    var semaphore = _locks.GetOrAdd(chatId, _ => new SemaphoreSlim(1, 1));

    // Waiting happens before the try block, so Release in finally only runs after the semaphore
    // was actually acquired; a cancellation here throws without releasing.
    await semaphore.WaitAsync(cancellationToken);

    try
    {
      var playerRatingSet = player.Hands
        .Where(r => _botSettings.RatingSet.Contains(r.HandType)).ToList();

      // No tag when the player has no hands of the configured rating types, or when every such
      // rating still equals the configured starting Elo.
      if (playerRatingSet.NullOrEmpty() || playerRatingSet.All(r => r.Rating == _botSettings.Configuration.StartRatingElo))
        return false;

      // For example, ratings 1520 and 1480 give the title "1520 " followed by the rating name.
      var title = GenerateCustomTitle(playerRatingSet);

      if (IsCustomTitleAlreadyUsed(chatId, player.TelegramUserId.Value, title))
        return false;

      try
      {
        await _botClient.SetChatMemberTag(chatId, player.TelegramUserId.Value, title, cancellationToken);
        _logger.LogInformation($"New member tag for {player}: {title}");
        return true;
      }
      catch (Exception e)
      {
        // The cached title for this user is reset when Telegram rejects the tag.
        await _cache.ResetUserTitleAsync(_botSettings.Type, chatId, player.TelegramUserId.Value);
        _logger.LogWarning($"Unable to change a tag for {player}: {e.Message}");
        return false;
      }
    }
    finally
    {
      semaphore.Release();

      // A count of 1 after release means no holder remains, so the entry is removed to keep the
      // dictionary from growing with every chat.
      if (semaphore.CurrentCount == 1)
        _locks.TryRemove(chatId, out _);
    }
  }

  /// <summary>
  /// True only for an editable, non-anonymous administrator whose delete, restrict, video chat,
  /// promote and edit rights are all off, who can manage the chat, and whose change-info, pin and
  /// topic rights equal the given chat permissions; CanManageTopics must be non-null to match.
  /// </summary>
  internal static bool JustCustomTitle(ChatMember member, ChatPermissions permissions)
  {
    return member is ChatMemberAdministrator
    {
      CanBeEdited: true,
      CanChangeInfo: var canChangeInfo,
      CanDeleteMessages: false,
      CanRestrictMembers: false,
      CanPinMessages: var pinMessages,
      CanManageTopics: { } manageTopics,
      CanManageVideoChats: false,
      IsAnonymous: false,
      CanPromoteMembers: false,
      CanEditMessages: false,
      CanManageChat: var manageChat
    } && canChangeInfo == permissions.CanChangeInfo &&
        pinMessages == permissions.CanPinMessages &&
        manageTopics == permissions.CanManageTopics &&
        manageChat;
  }

  private bool IsCustomTitleAlreadyUsed(long chatId, long userId, string title)
  {
    return _cache.IsSameTitle(_botSettings.Type, chatId, userId, title);
  }

  private async Task<bool> IsCustomTitleAllowedAsync(long chatId, CancellationToken cancellationToken)
  {
    // Telegram group and supergroup ids are negative, so a positive id is a private chat where
    // member tags do not apply.
    if (chatId > 0)
      return false;

    // The value is cached per bot type and chat; the delegate supplies it by querying Telegram
    // when the cache asks for it.
    return await _cache.GetCustomTitlePermissionsAsync(_botSettings.Type, chatId,
      async () => await CheckCustomTitlePermissionsAsync(chatId, cancellationToken));
  }

  private async Task<bool> CheckCustomTitlePermissionsAsync(long chatId, CancellationToken cancellationToken)
  {
    _logger.LogInformation($"Obtaining chat {chatId} permissions.");

    var member = await _botClient.GetChatMember(chatId, _botClient.BotId, cancellationToken);

    // Either the tag-management right or the pin right counts as enough for the bot to set tags.
    var permitted = member is ChatMemberAdministrator { CanManageTags: true } or ChatMemberAdministrator { CanPinMessages: true };

    _logger.LogInformation($"Chat {chatId} is {(permitted ? "" : "NOT ")}permitted to set member tags for bot id {_botClient.BotId}.");
    return permitted;
  }

  internal string GenerateCustomTitle(IEnumerable<HandModel> playerRatingSet)
  {
    // Max would throw on an empty sequence; UpdateCustomTitleAsync only calls this after ruling
    // out an empty rating set.
    return $"{playerRatingSet.Max(r => r.Rating)} {_botSettings.RatingName(new TranslationBase())}";
  }
}
