/*
 * Holds two command strings and an optional message id.
 */
namespace ALDENO.Types;

public record LoadDialogData(string CommandObject, string CommandType, int? MessageId);
