using System.Text.RegularExpressions;

namespace ALDENO.Messages;

/// <summary>
/// The mention markup of the geo-chat: <c>@[42]</c> names the player with id
/// 42. The visible <c>@nickname</c> is rendered from the token and is never
/// what is stored.
/// </summary>
public static partial class MentionParser
{
	/// <summary>
	/// At most nine digits keeps the id at 999,999,999 or less, below int.MaxValue, so the
	/// int.Parse calls below cannot overflow. A tenth digit makes the text no token at all.
	/// </summary>
	[GeneratedRegex(@"@\[(\d{1,9})\]")]
	private static partial Regex Token();

	/// <summary>The canonical token for one player.</summary>
	public static string TokenOf(int playerId)
	{
		return $"@[{playerId}]";
	}

	/// <summary>The distinct player ids named in the content, in order of first appearance.</summary>
	public static IReadOnlyList<int> Parse(string content)
	{
		var ids = new List<int>();
		foreach (Match match in Token().Matches(content))
		{
			var id = int.Parse(match.Groups[1].Value);
			// Duplicates are dropped. For example, "@[7] hi @[7] @[3]" gives [7, 3].
			if (!ids.Contains(id))
				ids.Add(id);
		}

		return ids;
	}

	/// <summary>
	/// Renders the content for display: every token becomes <c>@nickname</c>.
	/// A named player without a nickname renders as nothing, and the result is
	/// trimmed.
	/// </summary>
	public static string Render(string content, Func<int, string> nameOf)
	{
		return Token()
			.Replace(content, match =>
			{
				var nickname = nameOf(int.Parse(match.Groups[1].Value));
				// Removing a token can leave stray spaces: "@[5] hi" with no nickname for 5
				// becomes " hi", which the trim turns into "hi".
				return nickname == null ? string.Empty : $"@{nickname}";
			})
			.Trim();
	}

	/// <summary>
	/// Renders the content for stop-list checking: a token of a player with a
	/// nickname becomes <c>@nickname</c>, a named player without one is left
	/// as the token itself. The result is not trimmed.
	/// </summary>
	public static string RenderKnown(string content, Func<int, string> nameOf)
	{
		return Token()
			.Replace(content, match =>
			{
				var nickname = nameOf(int.Parse(match.Groups[1].Value));
				// An unknown player keeps the literal token, so the stop-list still sees the raw
				// markup instead of losing it.
				return nickname == null ? match.Value : $"@{nickname}";
			});
	}

	/// <summary>
	/// Whether the content carries anything that reads as a link.
	/// </summary>
	public static bool ContainsLink(string content)
	{
		return content.Contains("http://", StringComparison.OrdinalIgnoreCase)
			|| content.Contains("https://", StringComparison.OrdinalIgnoreCase)
			|| content.Contains("www.", StringComparison.OrdinalIgnoreCase)
			|| content.Contains("t.me/", StringComparison.OrdinalIgnoreCase);
	}
}
