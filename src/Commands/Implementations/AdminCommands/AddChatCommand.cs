/*
 * Links the bot to the chat a message came from, delegating the work to the chat settings action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;

using Telegram.Bot;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class AddChatCommand : AbstractCommand
{
    private readonly ChatSettingsAction _settingsSR;
    
    public AddChatCommand(ChatSettingsAction settingsSR)
    {
        _settingsSR = settingsSR;
    }
    
    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        var action = InitializeAction(_settingsSR);
        // The chat is fetched from Telegram by its id, so linking gets the current chat details
        // alongside the message and player.
        var chat = await BotClient!.GetChat(Message.Chat.Id, cancellationToken);
        await action.LinkBotWithChatAsync(Message, Player!, chat, cancellationToken);
    }
}
