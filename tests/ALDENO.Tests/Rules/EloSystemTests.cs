/*
 * Checks the rating arithmetic of EloSystem and the qualification check on a hand, using hands
 * built by Hand with only rating, game count and qualification points set.
 */
using ALDENO.DataProviders.Models;
using ALDENO.Extensions;
using ALDENO.RatingSystems;
using Xunit;

namespace ALDENO.Tests.Rules;

public class EloSystemTests
{
    private static HandModel Hand(int rating, int games = 0, int qualificationPoints = 0) =>
        new() { Rating = rating, Games = games, QualificationPoints = qualificationPoints };

    [Fact]
    public void A_win_between_equals_moves_both_ratings_by_the_same_amount()
    {
        // A 3:1 win between two 1000-rated newcomers lifts the winner above 1000. The pair still
        // sums to 2000, so the loser drops by exactly the winner's gain.
        new EloSystem(1).CalculateNewRating(Hand(1000), Hand(1000), 3, 1, out var rating1, out var rating2);

        Assert.True(rating1 > 1000);
        Assert.Equal(2000, rating1 + rating2);
    }

    [Fact]
    public void Experienced_players_move_less_than_new_ones()
    {
        new EloSystem(1).CalculateNewRating(Hand(1000), Hand(1000), 1, 0, out var newcomer, out _);
        new EloSystem(1).CalculateNewRating(Hand(1000, games: 100), Hand(1000, games: 100), 1, 0, out var veteran, out _);

        // With the same 1:0 result between equals, a hand with no games gains 20 points and one
        // with 100 games gains 10, half as much.
        Assert.Equal(1020, newcomer);
        Assert.Equal(1010, veteran);
    }

    [Fact]
    public void A_player_400_ahead_gains_nothing_when_the_rule_forbids_it_but_still_loses()
    {
        var system = new EloSystem(1);
        // The ratings differ by 500 and the flag is off, so the 3:0 winner stays at 1500. The 0:3
        // loss on the next line still costs points.
        system.CalculateNewRating(Hand(1500), Hand(1000), 3, 0, out var winner, out _, canIncreaseRating400: false);
        system.CalculateNewRating(Hand(1500), Hand(1000), 0, 3, out var loser, out _, canIncreaseRating400: false);

        Assert.Equal(1500, winner);
        Assert.True(loser < 1500);
    }

    [Theory]
    [InlineData(9, true)]
    [InlineData(10, false)]
    public void A_hand_qualifies_on_reaching_the_qualification_points(int points, bool notQualified)
    {
        // Nine points leave the hand not qualified; ten qualify it.
        Assert.Equal(notQualified, Hand(1000, qualificationPoints: points).IsNotQualified());
    }
}
