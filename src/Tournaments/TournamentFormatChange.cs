/*
 * Works out how far an active tournament's format may still be edited and whether a requested
 * schema keeps what is already locked. ScopeOf grades the matches by whether play has started on
 * them, and KeepsLockedParts then compares the current and requested schemas for that scope
 * through GroupSplitEquals and StructureEquals.
 */
namespace ALDENO.Tournaments;

using System;
using System.Collections.Generic;
using System.Linq;
using ALDENO.DataProviders.Models;
using ALDENO.Tournaments.Schedulers;
using ALDENO.Types;

public static class TournamentFormatChange
{
    public static bool IsLocked(TournamentMatchModel match)
    {
        return match.Status is TournamentMatchStatus.InProgress or TournamentMatchStatus.Completed or TournamentMatchStatus.Walkover;
    }

    public static FormatEditScope ScopeOf(TournamentModel tournament)
    {
        // Tournaments that are not active, and active ones without matches, allow no format edit
        // here.
        if (tournament.Status != TournamentStatus.Active || tournament.Matches.Count == 0)
        {
            return FormatEditScope.None;
        }

        var groupLocked = false;
        var koLocked = false;
        foreach (var match in tournament.Matches)
        {
            if (!IsLocked(match))
            {
                continue;
            }

            // A single locked knockout match blocks every edit, while locked group matches only
            // narrow it. Example: one completed group match and no started knockout match give
            // SecondStage.
            if (GroupRoundCoding.IsGroupRound(match.Round))
            {
                groupLocked = true;
                continue;
            }

            koLocked = true;
        }

        if (koLocked)
        {
            return FormatEditScope.None;
        }

        if (!groupLocked)
        {
            return FormatEditScope.Full;
        }

        return FormatEditScope.SecondStage;
    }

    public static bool KeepsLockedParts(FormatEditScope scope, TournamentType currentType, TournamentSchema current, TournamentType requestedType, TournamentSchema requested)
    {
        // SecondStage needs a group format with the same split; None needs the same type and
        // structure, so only an unchanged format passes.
        return scope switch
        {
            FormatEditScope.SecondStage => TournamentFormatCatalog.GetFlags(requested.Type) is { Groups: true } && GroupSplitEquals(current, requested),
            FormatEditScope.Full => true,
            _ => currentType == requestedType && StructureEquals(current, requested)
        };
    }

    public static bool GroupSplitEquals(TournamentSchema a, TournamentSchema b)
    {
        // Size-based splits compare group size and other modes compare group count, so the field
        // the mode does not use is ignored.
        return a.GroupBy == b.GroupBy
               && (a.GroupBy == GroupByMode.Size
                   ? a.GroupSize == b.GroupSize
                   : a.GroupCount == b.GroupCount)
               && a.Seeding == b.Seeding;
    }

    public static bool StructureEquals(TournamentSchema a, TournamentSchema b)
    {
        var typeA = TournamentFormatCatalog.NormType(a.Type);
        var typeB = TournamentFormatCatalog.NormType(b.Type);
        if (!string.Equals(typeA, typeB, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        var flags = TournamentFormatCatalog.GetFlags(typeA);
        if (flags is { Groups: true })
        {
            return GroupSplitEquals(a, b) && FinalsEqual(SchemaFinals.FinalsOf(a), SchemaFinals.FinalsOf(b));
        }

        if (flags is { Bracket: true })
        {
            return a.Placement == b.Placement && a.Seeding == b.Seeding;
        }

        // Formats with neither groups nor a bracket have no structure left to compare.
        return true;
    }

    private static bool FinalsEqual(IReadOnlyList<TournamentFinal> a, IReadOnlyList<TournamentFinal> b)
    {
        // Count is checked first because Zip stops at the shorter list; Sets is zeroed on copies
        // so finals differing only in set count still match, while their order still matters.
        return a.Count == b.Count && a.Zip(b).All(pair => pair.First with { Sets = 0 } == pair.Second with { Sets = 0 });
    }
}
