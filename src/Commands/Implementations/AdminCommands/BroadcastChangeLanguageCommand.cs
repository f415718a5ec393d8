/*
 * Handles a callback that changes the language during a broadcast by forwarding the callback query
 * and player to the broadcast action.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class BroadcastChangeLanguageCommand : AbstractCommand
{
    private readonly BroadcastAction _broadcast;

    internal BroadcastCommandData Model { get; set; }

    public BroadcastChangeLanguageCommand(BroadcastAction _broadcast)
    {
        this._broadcast = _broadcast;
        Model = new BroadcastCommandData();
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // CallbackQuery and Player are passed with the null-forgiving operator, so this code does
        // not check them for null.
        await InitializeAction(_broadcast)
            .ChangeLanguageAsync(CallbackQuery!, Player!, cancellationToken);
    }
}
