/*
 * Holds one imported rating entry: the rated hand, its owning player, the new rating and games
 * count, and a free comment.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ALDENO.Commands.Abstractions;
using ALDENO.DataProviders.Models;

namespace ALDENO.Commands.Models;

[Serializable]
public class RatingImportCommandData : AbstractCommandModel
{
    public HandModel? Player { get; set; }

    public PlayerModel? Owner { get; set; }

    public int? RatingNew { get; set; }

    public int? GamesNew { get; set; }

    public string Comment { get; set; } = "";

    /// <summary>
    /// The comment defaults to empty and is not checked; Command and every other field must be set.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Player), nameof(Owner),  nameof(RatingNew), nameof(GamesNew))]
    public override bool IsFull()
    {
        return Command != null 
               && Player != null 
               && Owner != null 
               && RatingNew.HasValue 
               && GamesNew.HasValue;
    }
}
