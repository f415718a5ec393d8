/*
 * Byte-backed edit scope levels; None is zero and therefore the default value.
 */
namespace ALDENO.Types;

public enum FormatEditScope : byte
{
	None,
	SecondStage,
	Full,
}
