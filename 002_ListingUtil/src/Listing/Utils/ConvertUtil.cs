using System;
using System.Globalization;

namespace Listing.Utils
{
    public class ConvertUtil
    {
        /// <summary>
        /// To convert 13 digits EAN # to ISBN 
        /// </summary>
        /// <param name="ean">13 digits EAN # </param>
        /// <returns>if EAN is not ISBN compatible, return false</returns>
        public static bool DoEAN2ISBN(ref string ean)
        {
            if (string.IsNullOrEmpty(ean))
            {
                return false;
            }
            // Added check to make sure we're comparing correctly.
            ean = ean.Trim();
            if (ean.Length != 13)
            {
                return false;
            }

            // ISBN-convertible prefixes are 978 or 979 or 976 or 290
            if (!ean.StartsWith("978") && !ean.StartsWith("979") && !ean.StartsWith("976") && !ean.StartsWith("290"))
            {
                return false;
            }

            // remove the first three (978 or 979) and the last one (check digit) to produce the first 9 digits of the ISBN
            ean = ean.Substring(3, ean.Length - 4);

            char[] oChars = ean.ToCharArray();
            int iTotal;
            try
            {
                // Weights run from 10 down to 2. A non-digit character makes int.Parse throw, so
                // bad digits raise an exception instead of returning false.
                iTotal = int.Parse(oChars[0].ToString(CultureInfo.InvariantCulture)) * 10 +
                        int.Parse(oChars[1].ToString(CultureInfo.InvariantCulture)) * 9 +
                        int.Parse(oChars[2].ToString(CultureInfo.InvariantCulture)) * 8 +
                        int.Parse(oChars[3].ToString(CultureInfo.InvariantCulture)) * 7 +
                        int.Parse(oChars[4].ToString(CultureInfo.InvariantCulture)) * 6 +
                        int.Parse(oChars[5].ToString(CultureInfo.InvariantCulture)) * 5 +
                        int.Parse(oChars[6].ToString(CultureInfo.InvariantCulture)) * 4 +
                        int.Parse(oChars[7].ToString(CultureInfo.InvariantCulture)) * 3 +
                        int.Parse(oChars[8].ToString(CultureInfo.InvariantCulture)) * 2;
            }
            catch (Exception ex)
            {
                throw ex;
            }

            // Example: 030640615 gives 0+27+0+42+24+0+24+3+10 = 130, and 130 % 11 = 9, so the
            // check digit is 11 - 9 = 2.
            int remainder = iTotal % 11;

            // A remainder of 0 stays 0, because 11 would not fit in one digit.
            if (remainder != 0)
                remainder = 11 - remainder;

            if (10 != remainder)
            {
                ean = ean + remainder.ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                // A check value of 10 is written as "X" so the ISBN stays 10 characters long.
                ean = ean + "X";
            }

            return true;
        }
    }
}
