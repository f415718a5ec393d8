/*
 * TT builds a new map on every read: Main has no markers and so matches no text, while Weak
 * matches the weak-hand indicators.
 */
using System.Collections.Generic;
using ALDENO.Types;

namespace ALDENO.Commands.Parsers;

public static class RatingTypeMappings
{
    public static Dictionary<HandType, List<string>> TT => new()
    {
        { HandType.Main, new List<string>() },
        { HandType.Weak, new List<string>(Indicators.WeakHand) }
    };
}
