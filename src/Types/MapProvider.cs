/*
 * Byte-backed map provider choices; Google is zero and thus the default value.
 */
namespace ALDENO.Types;

public enum MapProvider : byte
{
	Google,
	Yandex,
	TwoGis,
	Osm,
	Apple,
}
