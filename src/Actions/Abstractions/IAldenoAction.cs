/*
 * Base contract that gives every action a settable culture for localized output.
 */
using System.Globalization;

namespace ALDENO.Actions.Abstractions;

public interface IAldenoAction
{
	CultureInfo CurrentCultureInfo { get; set; }
}
