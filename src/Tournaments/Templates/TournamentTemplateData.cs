using System.Text.Json.Nodes;

namespace ALDENO.Tournaments.Templates;

/// <summary>
/// The content of a tournament template (the creation form's fields and the bracket data), kept as
/// the JSON object it is stored as, so a template round-trips whatever fields it holds.
/// </summary>
public sealed class TournamentTemplateData
{
    public JsonObject Fields { get; init; } = new();

    /// <summary>Reads stored JSON; empty or malformed JSON gives an empty template.</summary>
    public static TournamentTemplateData Deserialize(string? json)
    {
        try
        {
            return new TournamentTemplateData { Fields = JsonNode.Parse(string.IsNullOrWhiteSpace(json) ? "{}" : json) as JsonObject ?? new() };
        }
        catch (System.Text.Json.JsonException)
        {
            return new TournamentTemplateData();
        }
    }

    public string Serialize() => Fields.ToJsonString();
}
