/*
 * Markers that flag a weak hand; scores have them stripped, and the weak rating mapping matches
 * them.
 */
using System.Collections.Generic;

namespace ALDENO.Commands.Parsers;

public static class Indicators
{
    public static readonly List<string> WeakHand = ["*", "!", "?"];
}
