/*
 * Join row linking one confirmation message to one game by their ids, with optional navigation
 * references to each side.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace ALDENO.DataProviders.Models;

[Table("ConfirmationMessageGames")]
public class ConfirmationMessageGameModel
{
    public int ConfirmationMessageId { get; set; }
    public int GameId { get; set; }
    public ConfirmationMessageModel? ConfirmationMessage { get; set; }
    public GameModel? Game { get; set; }
}
