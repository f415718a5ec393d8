/*
 * Wallet entry kinds with fixed byte values. TopUp is 0 and the default.
 */
namespace ALDENO.Types;

public enum VenueWalletEntryKind : byte
{
    TopUp = 0,
    Hold = 1,
    Capture = 2,
    Release = 3
}
