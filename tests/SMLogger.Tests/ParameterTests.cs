/*
 * Checks `ModBusParameter` on its own, without any port. It tests rounding of the stored text
 * under a comma-decimal culture, and how `setValue` handles registers that hold no valid date.
 */
using System;
using System.Globalization;
using System.Threading;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class ParameterTests
    {
        [Fact]
        public void TheRoundedValueIsRoundedInTheProgramsLanguageAndADateStaysAsItIs()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // ru-RU writes decimals with a comma. The culture is set on the thread and restored in
            // `finally`, so other tests keep their own.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
            try
            {
                // With `round = 2`, "3,14159" is parsed and written back with two decimals, giving
                // "3,14".
                Assert.Equal("3,14", new ModBusParameter() { round = 2, stringValue = "3,14159" }.stringValueRounded);
                // A DateTime text is not a number, so the rounded text equals the stored one.
                Assert.Equal("31.01.2024 12:34:56", new ModBusParameter() { stringValue = "31.01.2024 12:34:56" }.stringValueRounded);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void RegistersThatHoldNoDateGiveTheEmptyDate()
        {
            ModBusParameter date = new ModBusParameter() { valueType = ModBusParameterValueType.DateTime };

            // These registers name no valid date, yet `setValue` still reports success.
            // `stringValue` then holds the text of `new DateTime()`.
            Assert.True(date.setValue(new[] { 0x180D, 0x1F0C, 0x2238 }));
            Assert.Equal(new DateTime().ToString(), date.stringValue);
        }
    }
}
