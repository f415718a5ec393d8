/*
 * PlayerHand combines a player's identity (name, Telegram id and username, language, messaging
 * flag, token date) with one hand's rating, game count and qualification points. It is built from
 * a HandModel with its Player attached, or from a PlayerModel using its first hand, and
 * ToHandModel turns it back into a HandModel with a new PlayerModel attached. SimilarTo and
 * PlayerHandComparer treat two entries as one player when the hand types match and the Telegram
 * identities match.
 */
using System.Numerics;
using ALDENO.Configuration;
using ALDENO.DataProviders.Models;

namespace ALDENO.Types;
#pragma warning disable CS8618 // Non-nullable property is uninitialized. Consider declaring it as nullable.

public class PlayerHand
{
	public int PlayerId;

	public int HandId;

	public string? Name { get; set; }

	public long? TelegramUserId { get; set; }

	public string? TelegramUsername { get; set; }

	public HandType HandType { get; set; }

	public int Rating { get; set; } = 1000;
	public int Games { get; set; }
	public int QualificationPoints { get; set; }

	public string? LanguageCode { get; set; }

	public bool IsPMAllowed { get; set; }

	public DateTime? LastTokenDate { get; set; }

	public bool SimilarTo(PlayerHand? player)
	{
		if (player == null)
		{
			return false;
		}

		// User ids are compared when both sides have one. The case-insensitive username check
		// applies only when neither has an id, so an entry with an id never matches one without,
		// and a null username here gives false.
		if (HandType == player.HandType && 
			((TelegramUserId != null && player.TelegramUserId != null && TelegramUserId == player.TelegramUserId) ||
			(TelegramUserId == null && player.TelegramUserId == null && TelegramUsername != null &&
			TelegramUsername.Equals(player.TelegramUsername, StringComparison.InvariantCultureIgnoreCase))))
		{
			return true;
		}

		return false;
	}

	public PlayerHand()
	{ }

	internal PlayerHand(string? name, long? telegramUserId, string? telegramUsername, int rating, int games, byte qualificationPoints, string? languageCode)
	{
		Name = name;
		TelegramUserId = telegramUserId;
		TelegramUsername = telegramUsername;
		Rating = rating;
		QualificationPoints = qualificationPoints;
		Games = games;
		LanguageCode = languageCode;
	}

	internal PlayerHand(PlayerModel player)
	{
		PlayerId = player.Id;
		Name = player.Name;
		TelegramUserId = player.TelegramUserId;
		TelegramUsername = player.TelegramUsername;
		// Only the first hand is read, so Hands must hold at least one entry or the indexing
		// throws.
		HandId = player.Hands[0].Id;
		HandType = player.Hands[0].HandType;
		Rating = player.Hands[0].Rating;
		Games = player.Hands[0].Games;
		QualificationPoints = player.Hands[0].QualificationPoints;
		LanguageCode = player.LanguageCode;
		IsPMAllowed = player.IsPMAllowed;
		LastTokenDate = player.LastTokenDate;
	}

	internal PlayerHand(string name, long? telegramUserId)
		: this(name, telegramUserId, null, 1000, 0, 10, AldenoConfiguration.LanguageCode)
	{ }

	/// <summary>
	/// The name's hash becomes the Telegram user id, so same-named entries built this way match
	/// each other within one process. .NET string hashes can differ between runs.
	/// </summary>
	internal PlayerHand(string name, int rating, int games)
		: this(name, name.GetHashCode(), null, rating, games, 10, AldenoConfiguration.LanguageCode)
	{ }

	internal PlayerHand(string name)
		: this(name, name.GetHashCode(), null, 1000, 0, 10, AldenoConfiguration.LanguageCode)
	{ }

	public PlayerHand(HandModel playerHand)
	{
		// Player must be present because LastTokenDate is read from it.
		if (playerHand?.Player == null)
		{
			throw new ArgumentNullException(nameof(playerHand), "Unable to initialize without player data.");
		}

		PlayerId = playerHand.PlayerId;
		HandId = playerHand.Id;
		HandType = playerHand.HandType;
		Rating = playerHand.Rating;
		Games = playerHand.Games;
		QualificationPoints = playerHand.QualificationPoints;
		Name = playerHand.Name;
		TelegramUserId = playerHand.TelegramUserId;
		TelegramUsername = playerHand.TelegramUsername;
		LanguageCode = playerHand.LanguageCode;
		IsPMAllowed = playerHand.IsPMAllowed;
		LastTokenDate = playerHand.Player.LastTokenDate;
	}

	public string GetDisplayName()
	{
		// A set Name wins. With neither name nor username the result is just "@".
		return Name ?? "@" + TelegramUsername;
	}

	public override string ToString()
	{
		// Weak hands get an asterisk, e.g. "Ann* (42)".
		return $"{GetDisplayName()}{(HandType == HandType.Weak ? "*" : "")} ({TelegramUserId})";
	}

	public HandModel ToHandModel()
	{
		var player = new PlayerModel()
		{
			Id = PlayerId,
			Name = Name,
			TelegramUsername = TelegramUsername,
			TelegramUserId = TelegramUserId,
			IsPMAllowed = this.IsPMAllowed,
			TelegramLanguageCode = this.LanguageCode,
			LastTokenDate = LastTokenDate
		};

		var hand = new HandModel()
		{
			Id = HandId,
			HandType = HandType,
			Rating = Rating,
			Games = Games,
			QualificationPoints = QualificationPoints,
			PlayerId = PlayerId,
			Player = player
		};

		return hand;
	}
}

public class PlayerHandComparer : IEqualityComparer<PlayerHand>
{
	/// <summary>
	/// A null x gives false even when y is also null.
	/// </summary>
	public bool Equals(PlayerHand? x, PlayerHand? y) => (x != null && x.SimilarTo(y));

	/// <summary>
	/// Only the user id is hashed. Entries with no id all share the null hash, so username-matched
	/// pairs still land in one bucket, consistent with Equals.
	/// </summary>
	public int GetHashCode(PlayerHand obj) => obj.TelegramUserId.GetHashCode();
}
