/*
 * Folds wallet ledger entries into a balance by summing each kind separately, and an entry of any
 * other kind adds nothing. Captures reduce the total, and only holds not yet captured or released
 * stay held.
 */
using ALDENO.Types;

namespace ALDENO.Venues;

public readonly record struct VenueWalletEntry(VenueWalletEntryKind Kind, decimal Amount);

public readonly record struct VenueBalance(decimal Total, decimal Held, decimal Available);

public static class VenueWallet
{
    public static VenueBalance Fold(IEnumerable<VenueWalletEntry> entries)
    {
        decimal topUps = 0, holds = 0, captures = 0, releases = 0;
        foreach (var entry in entries)
        {
            switch (entry.Kind)
            {
                case VenueWalletEntryKind.TopUp: topUps += entry.Amount; break;
                case VenueWalletEntryKind.Hold: holds += entry.Amount; break;
                case VenueWalletEntryKind.Capture: captures += entry.Amount; break;
                case VenueWalletEntryKind.Release: releases += entry.Amount; break;
            }
        }
        var total = topUps - captures;
        // The result is clamped at zero, so a hold of 30 with a capture of 10 and a release of 5
        // leaves 15 held.
        var held = Math.Max(0, holds - captures - releases);
        // With a top-up of 100 and the entries above, the total is 90 and 75 is available.
        return new VenueBalance(total, held, total - held);
    }
}
