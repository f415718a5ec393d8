namespace ALDENO.DataProviders.Models.Comparers;

/// <summary>
/// Hands are equal when their ids are.
/// </summary>
public class HandModelIdComparer : IEqualityComparer<HandModel>
{
    public bool Equals(HandModel? x, HandModel? y) => x?.Id == y?.Id;

    public int GetHashCode(HandModel obj) => obj.Id.GetHashCode();
}
