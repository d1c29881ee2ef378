/*
 * Converts between integer light levels and eLightRange. ToRange maps values up to 0, 1–33, 34–66
 * and above 66 to four levels, ToPercentage returns the enum's underlying number, and Parse
 * accepts spaces in place of underscores.
 */
namespace Belvador
{
    public static class LightRange
    {
        public static Belvador.eLightRange ToRange(int value)
        {
            if (value <= 0) return eLightRange.No_Light;
            else if (value <= 33) return eLightRange.Low_Light;
            else if (value <= 66) return eLightRange.Medium_Light;
            else return eLightRange.Full_Light;
        }

        public static int ToPercentage(Belvador.eLightRange value)
        {
            return System.Convert.ToInt32(value);
        }

        public static Belvador.eLightRange Parse(string eLigntRangeValue)
        {
            return (eLightRange)System.Enum.Parse(typeof(eLightRange), eLigntRangeValue.Replace(" ", "_"));
        }
    }
}
