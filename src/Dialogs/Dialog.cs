/*
 * Stores an in-progress command between messages as JSON, together with its assembly-qualified
 * type name, and later restores it into that same type. UpdateAsync and CompleteAsync make the
 * same repository call and differ only in the completion flag. LoadCommandAsync returns null
 * whenever the stored record, its type or its JSON cannot be used.
 */
using Newtonsoft.Json;
using ALDENO.Commands.Abstractions;
using ALDENO.DataProviders.Abstractions;
using ALDENO.Types;

namespace ALDENO.Dialogs;

public class Dialog {
    /// <summary>
    /// Ignoring reference loops lets commands that refer back to themselves serialize instead of
    /// making Json.NET throw. Writing and reading use the same settings.
    /// </summary>
    private static readonly JsonSerializerSettings? _dialogSettings = new() {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore
    };

    private readonly IDialogRepository _dialogRepository;

    public Dialog(IDialogRepository _dialogRepository) {
        this._dialogRepository = _dialogRepository;
    }

    public virtual async Task<AbstractCommandModel?> LoadCommandAsync(TelegramIds confirmationIds, int playerId) {
        var data = await _dialogRepository.LoadDialogAsync(confirmationIds, playerId);
        if (data is null)
            return null;
        // CommandType is the assembly-qualified name written by UpdateAsync or CompleteAsync. A
        // name that no longer resolves makes the dialog count as absent.
        if (Type.GetType(data.CommandType) is not { } commandType)
            return null;
        AbstractCommandModel? command;
        try {
            command = (AbstractCommandModel?)JsonConvert.DeserializeObject(data.CommandObject, commandType, _dialogSettings);
        } catch (JsonException) {
            return null;
        }
        if (command is null) {
            return null;
        }
        // DialogRespondId is taken from the record's MessageId rather than from the deserialized
        // JSON.
        command.DialogRespondId = data.MessageId;
        return command;
    }

    public virtual async Task UpdateAsync(TelegramIds confirmationIds, int? messageId, AbstractCommandModel command, int playerId) {
        var type = command.GetType().AssemblyQualifiedName!;
        var document = JsonConvert.SerializeObject(command, _dialogSettings);
        await _dialogRepository.UpdateDialogAsync(confirmationIds, messageId, type, document, playerId, completeDialog: false);
    } 
    
    public virtual async Task CompleteAsync(TelegramIds confirmationIds, int? messageId, AbstractCommandModel command, int playerId) {
        var type = command.GetType().AssemblyQualifiedName!;
        var document = JsonConvert.SerializeObject(command, _dialogSettings);
        await _dialogRepository.UpdateDialogAsync(confirmationIds, messageId, type, document, playerId, completeDialog: true);
    }
}
