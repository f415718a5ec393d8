namespace ALDENO.DataProviders.Models.Comparers;

/// <summary>
/// Players are equal when their ids are.
/// </summary>
public class PlayerModelComparer : IEqualityComparer<PlayerModel>
{
    public bool Equals(PlayerModel? x, PlayerModel? y) => x?.Id == y?.Id;

    public int GetHashCode(PlayerModel obj) => obj.Id.GetHashCode();
}
