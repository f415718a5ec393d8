/*
 * Maps a ladder game that one participant reports against another, with its score, review status,
 * optional reject reason and optional link to a game record.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq.Expressions;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

[Table("TournamentLadderGames")]
public class TournamentLadderGameModel
{
    [System.ComponentModel.DataAnnotations.Key]
    public int Id { get; set; }

    public int TournamentId { get; set; }
    public TournamentModel? Tournament { get; set; }

    public int RecordedByParticipantId { get; set; }
    public TournamentParticipantModel? RecordedBy { get; set; }

    public int OpponentParticipantId { get; set; }
    public TournamentParticipantModel? Opponent { get; set; }

    /// <summary>
    /// Set counts are stored from the reporter's side: SetsRecorder belongs to RecordedBy and
    /// SetsOpponent belongs to Opponent. As bytes, each count ranges from 0 to 255.
    /// </summary>
    public byte SetsRecorder { get; set; }
    public byte SetsOpponent { get; set; }
    public DateTime CreatedAt { get; set; }

    /// <summary>
    /// The enum column stores names, so these labels must match the LadderGameStatus members.
    /// </summary>
    [Column(TypeName = "enum('Pending','Confirmed','Rejected','AutoConfirmed','Expired')")]
    public LadderGameStatus Status { get; set; }

    /// <summary>
    /// RejectReason is nullable, so a game that was not rejected can leave it empty.
    /// </summary>
    [Column(TypeName = "enum('NotPlayed','WrongScore','Duplicate')")]
    public LadderRejectReason? RejectReason { get; set; }

    public DateTime? DecidedAt { get; set; }

    /// <summary>
    /// The linked game is optional, so a ladder result can exist without a game row.
    /// </summary>
    public int? GameId { get; set; }
    public GameModel? Game { get; set; }
}
