namespace ALDENO.Types;

/// <summary>
/// Byte-backed without explicit values; Info is 0 and Closed is 1.
/// </summary>
public enum VenueAnnouncementKind : byte
{
    Info, //Информационная
    Closed, //о закрытом зале
}
