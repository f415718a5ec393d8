/*
 * Parses a two-number game score from text, allowing weak-hand markers, a colon or spaces as
 * separator, and a decimal comma.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Telegram.Bot.Types;

namespace ALDENO.Commands.Parsers;

public static class ScoreParser
{
    public static bool TryParseScore(Message message, bool onlyInt, out decimal score1, out decimal score2)
    {
        return TryParseScoreValue(message.Text, onlyInt, out score1, out score2);
    }

    /// <summary>
    /// Any failure, including null text, fewer than two parts or unparsable numbers, returns false
    /// with both scores zero; parts after the second are ignored.
    /// </summary>
    public static bool TryParseScoreValue(string score, bool onlyInt, out decimal score1, out decimal score2)
    {
        try
        {
            score = StripIndicators(score, Indicators.WeakHand);
            // Without a colon, the text is split on spaces with empty parts removed, so "3 1" and
            // "3:1" both give 3 and 1.
            string[] scores = score.Split(":");
            if (scores.Length < 2)
            {
                scores = score.Split(" ")
                    .Where(p => !string.IsNullOrEmpty(p))
                    .ToArray();
            }

            if (onlyInt)
            {
                score1 = int.Parse(scores[0]);
                score2 = int.Parse(scores[1]);
            }
            else
            {
                score1 = decimal.Parse(scores[0].Replace(',', '.'), CultureInfo.InvariantCulture);
                score2 = decimal.Parse(scores[1].Replace(',', '.'), CultureInfo.InvariantCulture);
                // Decimal scores must be multiples of half a point: "2,5" becomes 2.5, and 25 mod
                // 5 is 0, so it passes; 1.3 gives 13 mod 5 = 3 and fails.
                if (((score1 * 10) % 5 != 0) || ((score2 * 10) % 5 != 0))
                {
                    score1 = 0;
                    score2 = 0;
                    return false;
                }
            }

            // Negative values are rejected in both integer and decimal modes.
            if (score1 < 0 || score2 < 0)
            {
                score1 = 0;
                score2 = 0;
                return false;
            }

            return true;
        }
        catch
        {
            score1 = 0;
            score2 = 0;
            return false;
        }
    }

    private static string StripIndicators(string score, List<string> indicators)
    {
        string result = score;
        foreach (string indicator in indicators)
        {
            result = result.Replace(indicator, string.Empty);
        }

        return result;
    }
}
