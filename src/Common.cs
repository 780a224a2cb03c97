/*
 * Helpers shared by the form, Loader and export code: a reversible character substitution for
 * exchange files and a check for the last day of a month.
 */
using System;

namespace EdelUploader
{
    internal static class Common
    {
        public static string Encrypt(string text)
        {
            int key = 1212;
            // Each listed character is XORed with 1212; for example 'a' (97) becomes char 1245.
            // Characters not in the list pass through unchanged. XOR undoes itself, so Decrypt
            // maps each result back using the same list and key, which means both lists must stay
            // identical.
            string forEncryption = "абвгдеёжзийклмнопрстуфхцчшщъыьэюяАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯabcdefghijklmnopqrstuvwxwzABCDEFGHYJKLMNOPQRSTUVWXWZ0123456789.:/<>=\n";
            string encoded = text;
            for (int i = 0; i < forEncryption.Length; i++)
            {
                char text1 = forEncryption[i];
                char text2 = (char)(forEncryption[i] ^ key);
                encoded = encoded.Replace(text1, text2);
            }
            return encoded;
        }

        public static string Decrypt(string text)
        {
            int key = 1212;
            string forDecryption = "абвгдеёжзийклмнопрстуфхцчшщъыьэюяАБВГДЕЁЖЗИЙКЛМНОПРСТУФХЦЧШЩЪЫЬЭЮЯabcdefghijklmnopqrstuvwxwzABCDEFGHYJKLMNOPQRSTUVWXWZ0123456789.:/<>=\n";
            string decoded = text;
            for (int i = 0; i < forDecryption.Length; i++)
            {
                char encripted = forDecryption[i];
                char notEncripted = (char)(forDecryption[i] ^ key);
                decoded = decoded.Replace(notEncripted, encripted);
            }
            return decoded;
        }

        /// <summary>
        /// Compares only the date part, so the time of day is ignored. In a leap-year February only
        /// day 29 returns true.
        /// </summary>
        public static bool LastDay(DateTime Period)
        {
            DateTime periodDate = new DateTime(Period.Year, Period.Month, Period.Day);
            DateTime lastdayOfMonth = new DateTime(Period.Year, Period.Month, DateTime.DaysInMonth(Period.Year, Period.Month));
            return periodDate == lastdayOfMonth;
        }
    }
}
