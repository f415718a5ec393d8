namespace ALDENO.DataProviders.Abstractions;

/// <summary>Сумма пожертвований за календарный месяц.</summary>
public record MonthlyDonations(int Year, int Month, decimal Amount);
