using ALDENO.ExternalRatings.Abstractions;

namespace ALDENO.ExternalRatings;

public class RttfRatingConverter : IRatingConverter
{
    /// <remarks>
    ///
    /// For x in (-inf, 550]: f(x) = 2*x + 700
    /// For x in (550, 750]: f(x) = x + 1250
    /// For x in (750, +inf): f(x) = 1.25 * x + 1062.5
    ///
    /// </remarks>

    public int Convert(int rating)
    {
        // Conversion is piecewise linear and continuous: 550 → 1800, 750 → 2000; 800 → 2062
        // because of truncation toward zero.
        if (rating <= 550)
            return 2 * rating + 700;
        else if (rating <= 750)
            return rating + 1250;
        else
            return (int)(1.25 * rating + 1062.5);
    }

    public int ConvertBack(int rating)
    {
        // Inverts Convert using the converted breakpoints 1800 and 2000, clamping to zero; integer
        // division rounds 1801-style odd values down.
        if (rating <= 1800)
            return System.Math.Max(0, (rating - 700) / 2);
        else if (rating <= 2000)
            return System.Math.Max(0, rating - 1250);
        else
            return System.Math.Max(0, (int)System.Math.Round((rating - 1062.5) / 1.25));
    }
}
