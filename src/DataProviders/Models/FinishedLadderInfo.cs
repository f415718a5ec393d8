using System;

namespace ALDENO.DataProviders.Models;

// Ladder state kept once a ladder is finished. Carries AutoConfirmDays so a
// pending row's auto-sign deadline can be computed from its own submit date.
// AutoConfirmDays is null when the ladder never auto-confirms.
public sealed record FinishedLadderInfo(byte? AutoConfirmDays)
{
    // The instant a sign would auto-confirm: submit + N days.
    public static DateTime AutoConfirmAt(DateTime submitDate, byte autoConfirmDays)
        => submitDate.AddDays(autoConfirmDays);
}
