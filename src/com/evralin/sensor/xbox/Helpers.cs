/*
 * Shared helpers: epoch-millisecond timestamps, formatting whole numbers in any radix from 2 to
 * 36, random base-36 strings built from those digits, and a set-or-add for dictionaries that the
 * stream uses to fill its request attributes.
 */
using System;
using System.Collections.Generic;

namespace com.evralin.sensor.xbox
{
    static class DateTimeExtensions
    {
        /// <summary>
        /// Converts to UTC, then counts milliseconds since 1970-01-01 and rounds any fraction up,
        /// so 1.2 ms past the epoch gives 2.
        /// </summary>
        public static long GetTime(this DateTime dateTime)
        {
            var startDateTime = new System.DateTime(1970, 1, 1);
            return (long)Math.Ceiling((dateTime.ToUniversalTime() - startDateTime).TotalMilliseconds);
        }
    }

    static class Helpers
    {
        /// <summary>
        /// Each pass appends exactly one character, because any value from Next(36) is a single
        /// base-36 digit, so the result has exactly length characters; zero or a negative length
        /// gives an empty string.
        /// </summary>
        public static string GenerateRandomBase36(int length)
        {
             var rnd = new Random();
             var str = "";

             while (str.Length < length)
             {
                 str += rnd.Next(36).ToArbitrarySystem(36);
             }

             return str;
        }
    }

    static class NumbersExtensions
    {
        public static String ToArbitrarySystem(this double decimalNumber, int radix)
        {
            // Math.Round uses banker's rounding by default, so 2.5 becomes 2 and 3.5 becomes 4
            // before conversion.
            return ((long)Math.Round(decimalNumber)).ToArbitrarySystem(radix);
        }

        public static String ToArbitrarySystem(this Int32 decimalNumber,int radix)
        {
            return ((long)decimalNumber).ToArbitrarySystem(radix);
        }

        public static String ToArbitrarySystem(this long decimalNumber, int radix)
        {
            const int BitsInLong = 64;
            const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

            if (radix < 2 || radix > Digits.Length)
                throw new ArgumentException("The radix must be >= 2 and <= " +
                    Digits.Length.ToString());

            if (decimalNumber == 0)
                return "0";

            // Digits are written from the end of a 64-slot buffer, which is enough for the longest
            // base-2 value; e.g. 255 in radix 16 gives remainder 15 twice, so the kept slice is
            // "ff".
            int index = BitsInLong - 1;
            long currentNumber = Math.Abs(decimalNumber);
            char[] charArray = new char[BitsInLong];

            while (currentNumber != 0)
            {
                int remainder = (int)(currentNumber % radix);
                charArray[index--] = Digits[remainder];
                currentNumber = currentNumber / radix;
            }

            string result = new String(charArray, index + 1, BitsInLong - index - 1);
            if (decimalNumber < 0)
            {
                result = "-" + result;
            }

            return result;
        }
    }

    static class DictionaryExtensions
    { 

        /// <summary>
        /// An existing key is overwritten instead of throwing, as Add would.
        /// </summary>
        public static void AddorInsert<TKey,TValue>(this Dictionary<TKey,TValue> dic, TKey key, TValue value)
        {
            if(dic.ContainsKey(key))
            {
                dic[key] = value;
            }
            else
            {
                dic.Add(key, value);
            }
        }
    }


}
