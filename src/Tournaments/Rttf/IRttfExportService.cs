/*
 * Synchronous contract that turns one tournament model into a single export string.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Tournaments.Rttf;

public interface IRttfExportService
{
    string Export(TournamentModel tournament);
}
