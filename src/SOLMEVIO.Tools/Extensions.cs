using System.Data;

namespace SOLMEVIO.Tools
{
    public static class Extensions
    {
        /// <summary>
        /// True when the table is there and has at least one row.
        /// </summary>
        public static bool HasRows(this DataTable? dt)
        {
            return dt != null && dt.Rows.Count > 0;
        }

        /// <summary>
        /// True only for text that Convert.ToDecimal takes, with the same styles and culture.
        /// </summary>
        public static bool IsNumericType(this string? value)
        {
            return decimal.TryParse(value, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.CurrentCulture, out _);
        }
    }
}
