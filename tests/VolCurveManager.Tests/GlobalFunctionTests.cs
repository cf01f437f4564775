using System;
using TCoreAPI;
using VolCurveManager.Models;
using VolCurveManager.Utilities;
using Xunit;

namespace VolCurveManager.Tests
{
    public class GlobalFunctionTests
    {
        public GlobalFunctionTests()
        {
            // xUnit makes a new instance per fact, so this runs before each one; Start builds the
            // module only once.
            ModuleFixture.Start();
        }

        [Fact]
        public void ParseTCoreSymbol_SplitsOptionsAndFutures()
        {
            TCoreSymbolInfo objOption = GlobalFunction.ParseTCoreSymbol("TC.O.TWF.TXO.202701.C.18000");
            Assert.Equal(new[] { "O", "TWF", "TXO", "202701", "C", "18000" },
                new[] { objOption.Type, objOption.Exchange, objOption.Variety, objOption.Month, objOption.CallPut, objOption.Strike });
            // A strike that holds a dot, as 4.5, comes back whole.
            Assert.Equal("4.5", GlobalFunction.ParseTCoreSymbol("TC.O.CBOT.OZC.202703.P.4.5").Strike);

            TCoreSymbolInfo objFuture = GlobalFunction.ParseTCoreSymbol("TC.F.TWF.FITX.202701");
            Assert.Equal("F", objFuture.Type);
            Assert.Equal("202701", objFuture.Month);
            // A future has no strike part.
            Assert.Null(objFuture.Strike);

            Assert.Null(GlobalFunction.ParseTCoreSymbol(""));
        }

        [Fact]
        public void GetLocalTime_ConvertsUtcIntsAndFallsBackToServerTime()
        {
            // The time int drops its leading zero: 13005 is read as 01:30:05 UTC on 2027-01-05,
            // then turned to local time.
            Assert.True(GlobalFunction.GetLocalTime(20270105, 13005, out DateTime dtTime));
            Assert.Equal(new DateTime(2027, 1, 5, 1, 30, 5, DateTimeKind.Utc).ToLocalTime(), dtTime);

            // Zero inputs give false plus the current time, checked within a window from two
            // seconds before to one second after now.
            DateTime dtBefore = DateTime.Now.AddSeconds(-1);
            Assert.False(GlobalFunction.GetLocalTime(0, 0, out dtTime));
            Assert.InRange(dtTime, dtBefore.AddSeconds(-1), DateTime.Now.AddSeconds(1));
        }

        [Fact]
        public void ConvertMonthToDisplay_DropsTheCentury()
        {
            Assert.Equal("2701", GlobalFunction.ConvertMonthToDisplay("202701"));
            Assert.Equal("", GlobalFunction.ConvertMonthToDisplay("2"));
            Assert.Equal("", GlobalFunction.ConvertMonthToDisplay(null));
        }

        [Fact]
        public void ConvertValueByTickSize_KeepsTheTickDecimals()
        {
            // The tick's decimals set the precision: 0.01 rounds 123.456 to 123.46, and a tick of
            // 1 keeps none.
            Assert.Equal("123.46", GlobalFunction.ConvertValueByTickSize(123.456m, 0.01m));
            Assert.Equal("123", GlobalFunction.ConvertValueByTickSize(123.456m, 1m));
        }

        [Fact]
        public void GetUSymbol_MarksFuturesOnly()
        {
            // Only futures get U_ before the exchange, and a future already marked is not marked
            // twice.
            Assert.Equal("TC.S.TWSE.2330", GlobalFunction.GetUSymbol("TC.S.TWSE.2330", "TC.S.TWSE.2330"));
            Assert.Equal("TC.F.U_TWF.FITX.202701", GlobalFunction.GetUSymbol("TC.F.TWF.FITX.202701", "TC.F.TWF.FITX.202701"));
            Assert.Equal("TC.F.U_TWF.FITX.202701", GlobalFunction.GetUSymbol("TC.F.U_TWF.FITX.202701", "TC.F.TWF.FITX.202701"));
        }

        [Fact]
        public void IsStockSplit_FollowsThePriceAdjustmentMark()
        {
            Util.AddInstrumentInfo(new InstrumentInfo { Symbol = "TC.O.TWSE.2330A.202701.C.600", SetPRIADJ = "A" });
            Util.AddInstrumentInfo(new InstrumentInfo { Symbol = "TC.O.TWSE.2330.202701.C.600" });
            // A record marked A in SetPRIADJ counts as a split; an empty mark does not.
            Assert.True(GlobalFunction.IsStockSplit("TC.O.TWSE.2330A.202701.C.600"));
            Assert.False(GlobalFunction.IsStockSplit("TC.O.TWSE.2330.202701.C.600"));
        }

        [Fact]
        public void SetAndCopyProductData_MoveFiguresByName()
        {
            ProductData objData = new ProductData();
            GlobalFunction.SetProductData(objData, "IV", "20.5");
            GlobalFunction.SetProductData(objData, "PSkw", "1.2");
            GlobalFunction.SetProductData(objData, "PSkwChanged", "0.1");
            GlobalFunction.SetProductData(objData, "NoSuchFigure", "x");
            Assert.Equal("20.5", objData.IV);
            Assert.Equal("1.2", objData.PSkw);

            ProductData objCopy = new ProductData();
            GlobalFunction.CopyProductData(objCopy, objData);
            Assert.Equal("20.5", objCopy.IV);
            Assert.Equal("1.2", objCopy.PSkw);
            // The Changed figure is not copied and stays null.
            Assert.Null(objCopy.PSkwChanged);
        }
    }
}
