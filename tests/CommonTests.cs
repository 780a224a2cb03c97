/*
 * Checks two static helpers on Common: that Encrypt and Decrypt round-trip text, and which dates
 * LastDay accepts. The assembly attribute runs every test class one at a time, because AppForm
 * tests share one ODBC source, one settings store and Application.OpenForms.
 */
using System;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EdelUploader.Tests
{
    public class CommonTests
    {
        [Fact]
        public void EncryptedTextDecryptsToTheSameText()
        {
            // Cyrillic letters, including Ё, and a newline make the round trip cover non-ASCII
            // characters and line breaks.
            string text = "<?xml version=\"1.0\"?>\n<Root><Content Hotel=\"Гостиница Ёлка\" Sum=\"1500.50\" Date=\"2026-12-14\" /></Root>";
            string encrypted = Common.Encrypt(text);
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Common.Decrypt(encrypted));
        }

        [Theory]
        [InlineData(2024, 2, 29, true)]
        [InlineData(2023, 2, 28, true)]
        [InlineData(2026, 12, 31, true)]
        [InlineData(2024, 2, 28, false)]
        [InlineData(2026, 12, 1, false)]
        public void LastDayIsTrueOnlyOnMonthsLastDay(int year, int month, int day, bool expected)
        {
            // A 15:30 time shows that the result ignores the time of day. 2024-02-28 is false only
            // because 2024 is a leap year.
            Assert.Equal(expected, Common.LastDay(new DateTime(year, month, day, 15, 30, 0)));
        }
    }
}
