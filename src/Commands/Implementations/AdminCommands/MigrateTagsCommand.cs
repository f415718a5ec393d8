/*
 * Message command that runs the unclassified action's tag migration for the incoming message. It
 * reads only Message, so WithMessage must be called before ExecuteAsync.
 */
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;

namespace ALDENO.Commands.Implementations.AdminCommands;

public class MigrateTagsCommand : AbstractCommand
{
    private readonly IUnclassifiedAction _unclassifiedSR;

    public MigrateTagsCommand(IUnclassifiedAction unclassified)
    {
        this._unclassifiedSR = unclassified;
    }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await InitializeAction(_unclassifiedSR).MigrateTagsAsync(Message, cancellationToken);
    }
}
