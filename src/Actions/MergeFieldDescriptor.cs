/*
 * Describes one merge field: a key, a display label, and a function that reads its value from a
 * player model.
 */
using ALDENO.DataProviders.Models;

namespace ALDENO.Actions;

/// <summary>
/// GetValue is declared as returning a nullable object, so callers must handle a null result.
/// </summary>
internal sealed record MergeFieldDescriptor(string Key, string Label, Func<PlayerModel, object?> GetValue);
