/*
 * Predicates on a hand's Telegram link and its qualification status.
 */
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;

namespace ALDENO.Extensions;

public static class HandModelExtensions
{
    public static bool IsTelegramUser(this HandModel hand)
    {
        return hand.TelegramUserId.HasValue || hand.TelegramUsername != null;
    }

    public static bool IsNotQualified(this HandModel hand)
    {
        // A hand with exactly EloQualificationPoints counts as qualified.
        return hand.QualificationPoints < AldenoConfiguration.EloQualificationPoints;
    }
}
