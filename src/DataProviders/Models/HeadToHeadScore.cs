namespace ALDENO.DataProviders.Models;

// Direct-encounter score between two players: wins per side + shared draws.
public readonly record struct HeadToHeadScore(int Player1Wins, int Player2Wins, int Draws)
{
    /// <summary>
    /// All games between the two; for example 3 + 2 + 1 = 6.
    /// </summary>
    public int Total => Player1Wins + Player2Wins + Draws;
}
