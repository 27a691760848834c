/*
 * Formats decimals for money display as grouped whole numbers; a null nullable decimal yields an
 * empty string.
 */
namespace Porter.Data.Extensions
{
    public static class NumericExtensions
    {
        public static string GetMoneyDisplay(this decimal? dec) 
        {
            if(!dec.HasValue){
                return "";
            }
            return GetMoneyDisplay(dec.Value);
        }
        public static string GetMoneyDisplay(this decimal dec) 
        {
            // N0 rounds away the fraction and uses the current culture, so 1234.5 becomes 1,235
            // under en-US.
            return dec.ToString("N0");
        }
    }
}
