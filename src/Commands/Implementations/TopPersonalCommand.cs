/*
 * Shows a player's rating per chat from a text message: ids collected by GetTelegramIds(false) go
 * to the top action's AskChatAsync, and the last chat message is never logged.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Extensions;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Displays a specific player's rating across available chats.
/// </summary>
public class TopPersonalCommand : AbstractCommand
{
    private TopAction _topSR;

    public TopPersonalCommand(TopAction _top)
    {
        this._topSR = _top;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_topSR).AskChatAsync(
            Player,
            Message.GetTelegramIds(false),
            cancellationToken);
        LogChatLastMessage = false;
    }
}
