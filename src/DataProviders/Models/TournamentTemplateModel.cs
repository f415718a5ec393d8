using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using ALDENO.Tournaments.Templates;
using ALDENO.Types;

namespace ALDENO.DataProviders.Models;

/// <summary>
/// Шаблон турнира: все поля формы «Создание турнира» и настройки вместе с данными
/// турнирного дерева (участники, результаты матчей, сцепки), сериализованными в <see cref="DataJson"/>.
/// </summary>
[Table("TournamentTemplates")]
public class TournamentTemplateModel
{
    [Key]
    public int Id { get; set; }

    [MaxLength(100)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The column lists the allowed values, so a new TournamentTemplateScope member needs this list
    /// and the schema updated too.
    /// </summary>
    [Column(TypeName = "enum('Personal','Club')")]
    public TournamentTemplateScope Scope { get; set; }

    /// <summary>Для клубного шаблона — клуб, в котором он создан.</summary>
    public int? VenueId { get; set; }

    public VenueModel? Venue { get; set; }

    public int AuthorId { get; set; }

    public PlayerModel? Author { get; set; }

    [Column(TypeName = "enum('Standard','Ladder')")]
    public TournamentTemplateKind Kind { get; set; }

    /// <summary>Сериализованный <see cref="TournamentTemplateData"/>.</summary>
    public string DataJson { get; set; } = "{}";

    /// <summary>Счётчик: сколько раз по шаблону создавали турнир.</summary>
    public int Uses { get; set; }

    public DateTime CreatedAt { get; set; }

    public DateTime UpdatedAt { get; set; }

    /// <summary>
    /// Not a column; DataJson is the only stored form, so both sides must stay compatible with the
    /// JSON already saved.
    /// </summary>
    [NotMapped]
    public TournamentTemplateData Data
    {
        // Deserializes on every read, so changes made to the returned object are lost unless it is
        // assigned back through the setter.
        get => TournamentTemplateData.Deserialize(DataJson);
        set => DataJson = value.Serialize();
    }
}
