namespace Belvador
{
    public static partial class BelvadorUtil
    {
        /// <summary>
        /// The Luhn (mod 10) check digit of a number, for example 7992739871 gives "3".
        /// </summary>
        public static string CheckDigit(long number)
        {
            string digits = number.ToString();
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                int d = digits[digits.Length - 1 - i] - '0';
                // Every second digit from the right, starting with the rightmost, is doubled.
                if (i % 2 == 0)
                {
                    d *= 2;
                    if (d > 9) d -= 9;
                }
                sum += d;
            }
            return ((10 - sum % 10) % 10).ToString();
        }
    }
}
