using System;
using System.Collections.Generic;
using System.Linq;
using ALDENO.PushNotifications;
using ALDENO.Services.Abstractions;
using ALDENO.Types;

namespace ALDENO.Notifications;

/// <summary>
/// The topic each mail kind and push type is classified as.
/// The mappings throw for a value nobody placed, so adding one cannot land silently.
/// </summary>
public static class NotificationTopics
{
    // The topics that carry at least one email kind.
    private static readonly HashSet<NotificationTopic> EmailTopics = Enum
        .GetValues<EmailPurpose>()
        .Select(purpose => purpose.GetTopic())
        .OfType<NotificationTopic>()
        .ToHashSet();

    /// <summary>
    /// The topic a player email rides on — null when the kind has none.
    /// </summary>
    public static NotificationTopic? GetTopic(this EmailPurpose purpose) => purpose switch
    {
        EmailPurpose.Registration or EmailPurpose.EmailChange or EmailPurpose.PasswordReset
            => NotificationTopic.Account,
        EmailPurpose.AccountRemoval or EmailPurpose.VenueClaim => null,
        EmailPurpose.ConfirmReminder => NotificationTopic.GameConfirmation,
        EmailPurpose.TournamentInvited => NotificationTopic.TournamentInvitations,
        EmailPurpose.TournamentRegistered => NotificationTopic.TournamentProgress,
        EmailPurpose.TournamentCancelled or EmailPurpose.TournamentWaitlistPromoted or
            EmailPurpose.TournamentPairFormed or EmailPurpose.TournamentBackToPairWait or
            EmailPurpose.TournamentNowWaitsForPair or EmailPurpose.TournamentNowWaitsForSeat or
            EmailPurpose.TournamentMovedToWaitlist or EmailPurpose.TournamentWaitlistRemoved or
            EmailPurpose.TournamentWaitlistDropped or EmailPurpose.TournamentRemovedByOrganizer or
            EmailPurpose.TournamentRescheduled or EmailPurpose.TournamentConfirmReminder or
            EmailPurpose.TournamentPromotedByOrganizer
            => NotificationTopic.TournamentParticipation,
        _ => throw new ArgumentOutOfRangeException(nameof(purpose), purpose, "The email kind has no topic yet.")
    };

    /// <summary>
    /// The topic a push type is classified as — null when it has none.
    /// </summary>
    public static NotificationTopic? GetTopic(this PushType pushType) => pushType switch
    {
        PushType.Unknown or PushType.Information or PushType.TournamentDataChanged => null,

        PushType.RttfProfileLinked => NotificationTopic.Account,

        PushType.NewGame or PushType.ConfirmReminder
            or PushType.LadderGameRecorded or PushType.LadderGamesAwaitConfirmation => NotificationTopic.GameConfirmation,

        PushType.GameConfirmed or PushType.GameDiscarded or PushType.GameReverted or PushType.QualificationPassed
            or PushType.Inactive
            or PushType.LadderGameRejected or PushType.LadderGameConfirmed or PushType.LadderGamesRated
            => NotificationTopic.GameResults,

        PushType.TournamentInvited => NotificationTopic.TournamentInvitations,

        PushType.TournamentParticipationReset or
            PushType.TournamentCancelled or PushType.TournamentConfirmReminder or
            PushType.TournamentParticipationChanged or PushType.TournamentRescheduled
            => NotificationTopic.TournamentParticipation,
        PushType.TournamentMatchCall or PushType.TournamentMatchStarted or PushType.TournamentMatchCompleted or
            PushType.TournamentFinished or PushType.TournamentRegistered or PushType.TournamentStarted or
            PushType.GuestLinkApproved or PushType.GuestLinkRejected or PushType.GuestLinked
            or PushType.GuestLinkExpired
            => NotificationTopic.TournamentProgress,
        PushType.TournamentNoShow or PushType.TournamentTableFree or PushType.TournamentCoOrganizerAssigned
            or PushType.TournamentCoOrganizerRemoved or PushType.TournamentCoOrganizerRightChanged
            or PushType.TournamentSeatFreedOrganizer or PushType.TournamentWaitlistConflict
            or PushType.GuestLinkRequested
            => NotificationTopic.TournamentOrganizing,
        PushType.NewMessage
            or PushType.GeoChatMention => NotificationTopic.Messages,

        _ => throw new ArgumentOutOfRangeException(nameof(pushType), pushType, "The push type has no topic yet.")
    };

    /// <summary>
    /// Whether the topic has no switch: the first topic value and TournamentParticipation.
    /// </summary>
    public static bool IsLocked(this NotificationTopic topic) =>
        topic is 0 or NotificationTopic.TournamentParticipation;

    /// <summary>
    /// EmailTopics is built once from every email kind, so a topic used only by pushes reports
    /// false here.
    /// </summary>
    public static bool HasEmails(this NotificationTopic topic) => EmailTopics.Contains(topic);

    /// <summary>
    /// The topic a player email rides on; for an open invitation, tournament participation mail rides on invitations.
    /// </summary>
    public static NotificationTopic EmailTopic(EmailPurpose purpose, bool openInvitation)
    {
        // Kinds with a null topic, such as account removal or venue claims, are not player emails
        // and throw here rather than pass unfiled.
        NotificationTopic topic = purpose.GetTopic()
            ?? throw new ArgumentOutOfRangeException(nameof(purpose), purpose, "Not a player email.");

        // Only participation mail moves to invitations; the other topics stay as mapped even for
        // an open invitation.
        return openInvitation && topic is NotificationTopic.TournamentParticipation
            ? NotificationTopic.TournamentInvitations
            : topic;
    }
}
