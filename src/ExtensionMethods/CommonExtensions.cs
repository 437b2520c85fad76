/*
 * Small extension helpers for scaling decimals to integers, truncating strings, computing age in
 * whole years and testing inclusive date ranges.
 */
namespace APIUtils.ExtensionMethods;

public static class CommonExtensions
{
    public static int DecimalToInt(this decimal valor, int decimais)
    {
        // Builds 10^decimais from a padded string: with decimais 2, "1" becomes "100", so 12.34
        // gives 1234.
        int multiplicador = Convert.ToInt32("1".PadRight(decimais + 1, '0'));
        return Convert.ToInt32(valor * multiplicador);
    }

    public static string Truncate(this string valor, int tamanho)
    {
        return valor.Length > tamanho ? valor.Substring(0, tamanho) : valor;
    }

    public static int CalcularIdade(this DateTime? birthDate)
    {
        if (!birthDate.HasValue) return 0;

        DateTime today = DateTime.Today;
        int idadeAnos = today.Year - birthDate.Value.Year;
        // Subtracts one year when this year's birthday has not yet arrived, so the age counts only
        // completed years.
        if (birthDate.Value.Date > today.AddYears(-idadeAnos)) idadeAnos--;

        return idadeAnos;
    }

    public static bool IsBetween(this DateTime data, DateTime inicio, DateTime fim)
    {
        return data >= inicio && data <= fim;
    }
}
