/*
 * Checks a tournament link sent during the import dialog. The message and player are sent to the
 * import action's link check along with an ImportCommandData created empty in the constructor,
 * which nothing in this class fills first.
 */
using System.Threading;
using System.Threading.Tasks;
using ALDENO.Actions.Abstractions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;

public class ImportDialogCommand : AbstractCommand
{
    private IImportAction _importSR;

    private const string COMMAND_NAME = "/import";

    public ImportDialogCommand(IImportAction _importSR)
    {
        this._importSR = _importSR;
        Model = new();
    }

    internal ImportCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_importSR)
            .CheckTournamentLinkAsync(Message, Player!, Model, cancellationToken);
    }
}
