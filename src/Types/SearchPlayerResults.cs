/*
 * Pairs a player with an optional distance, which may be null.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Types;

public record SearchPlayerResults(PlayerModel Player, int? Distance);
