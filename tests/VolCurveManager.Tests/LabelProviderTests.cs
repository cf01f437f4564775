/*
 * Checks the chart axis label providers: strike labels looked up in a decimal-keyed map,
 * two-decimal Y labels and time-of-day date labels.
 */
using System;
using System.Collections.Generic;
using VolCurveManager.Providers;
using Xunit;

namespace VolCurveManager.Tests
{
    public class LabelProviderTests
    {
        [Fact]
        public void StrikeAxisLabelProvider_LabelsKnownStrikesWithTheirSuffix()
        {
            // The double axis value is matched to its decimal strike key and the suffix is
            // appended; a strike not in the map gets an empty label.
            StrikeAxisLabelProvider objProvider = new StrikeAxisLabelProvider(new Dictionary<decimal, string> { { 100m, "A" }, { 105m, "" } });
            Assert.Equal("100A", objProvider.FormatLabel(100.0));
            Assert.Equal("105", objProvider.FormatCursorLabel(105.0));
            Assert.Equal("", objProvider.FormatLabel(110.0));
        }

        [Fact]
        public void YAxisLabelProviders_FormatTwoDecimals()
        {
            // The expected text comes from the current culture's formatting, so the test holds
            // whatever the decimal separator.
            Assert.Equal(12.35.ToString("0.00") + "%", new YAxisLabelProviderPercentage().FormatLabel(12.345));
            Assert.Equal(12.35.ToString("F2"), new YAxisLabelProviderRaw().FormatCursorLabel(12.345));
            Assert.Equal("", new YAxisLabelProviderRaw().FormatLabel(null));
        }

        [Fact]
        public void CategoryDateTimeAxisLabelProvider_ShowsTheTimeOfDay()
        {
            Assert.Equal("13:05:09", new CategoryDateTimeAxisLabelProvider().FormatLabel(new DateTime(2027, 1, 5, 13, 5, 9)));
            Assert.Equal("", new CategoryDateTimeAxisLabelProvider().FormatCursorLabel(null));
        }
    }
}
