/*
 * Pairs a temporary Guid with a game and its registration status, which defaults to Success.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Types;

public record GameBatchEntity(Guid TempGameId, GameModel Game, GameRegistrationStatus Status = GameRegistrationStatus.Success);
