/*
 * Answers inline queries rather than messages or callbacks: ExecuteAsync passes only the
 * InlineQuery and the cancellation token to the search action's ShowInlineSearchResultsAsync, so
 * neither Player nor Message takes part in the call.
 */
using ALDENO.Actions;
using ALDENO.Commands.Abstractions;
using ALDENO.Commands.Models;

namespace ALDENO.Commands.Implementations;

/// <summary>
/// Processes inline queries for player search by name.
/// </summary>
public class SearchByNameCommand : AbstractCommand
{
    private SearchAction _searchSR;

    public SearchByNameCommand(SearchAction _searchSR, ALDENO.Configuration.AldenoConfiguration _aldenoConfiguration)
    {
        this._searchSR = _searchSR;
        Model = new TopCommandData(_aldenoConfiguration);
    }

    internal TopCommandData Model { get; set; }

    public override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        await this.InitializeAction(_searchSR).ShowInlineSearchResultsAsync(InlineQuery, cancellationToken);
    }
}
