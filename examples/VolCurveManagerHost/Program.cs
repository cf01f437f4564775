// The host's part, as the Puzzle platform would play it: makes the platform's services (the
// stand-ins in stubs/), hands them one option class and its market data, creates the plug-in's
// module and opens the widget for that class in a window. Runs on Windows (WPF).
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Services;
using TCoreAPI;
using VolCurveManager;
using VolCurveManager.Views;

namespace VolCurveManagerHost
{
    public static class Program
    {
        /// <summary>
        /// The two option months, next month and the one after, as yyyyMM text. Every iMonth
        /// argument below indexes this array. Month 0 is also the class's HOT month, and Figures
        /// limits its far month to the last entry.
        /// </summary>
        private static readonly string[] m_arrMonth = { DateTime.Today.AddMonths(1).ToString("yyyyMM"), DateTime.Today.AddMonths(2).ToString("yyyyMM") };
        /// <summary>
        /// Strikes 100 points apart around the future price. Smile turns them into an IV curve
        /// that, for month 0, runs from 23.80 at 17800 (moneyness -1) down to 20.92 at 18200
        /// (moneyness 0.6).
        /// </summary>
        private static readonly int[] m_arrStrike = { 17800, 17900, 18000, 18100, 18200 };

        /// <summary>The index option day session, 08:45~13:45 Taipei time; TCore gives tradable times in UTC.</summary>
        private const string m_strTradableTime = "00:45~05:45";
        /// <summary>
        /// The at-the-money point: Smile measures moneyness from it, the history rows and figures
        /// are taken at it, and the front future is quoted at it.
        /// </summary>
        private const double m_dFuturePrice = 18050;
        /// <summary>
        /// Fixed-point scale for the long price and volatility fields. A price is multiplied by it,
        /// so 18050 becomes 180500000000000. A volatility percent is first divided by 100, so 20.50
        /// becomes 0.205 times this scale.
        /// </summary>
        private const double m_dPriceScale = 10000000000;

        /// <summary>
        /// WPF needs its Application and windows on a single-threaded-apartment thread, so Main
        /// carries this attribute.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            // All services are built, and the option class is published to the quote service with
            // its quotes, greeks and history, before the module, the Application or the view
            // exists.
            EventPlatformFactory objEventPlatformFactory = new EventPlatformFactory();
            SymbolInfoService objSymbolInfoService = new SymbolInfoService();
            QuoteService objQuoteService = new QuoteService();
            // The greeks service gets the same quote service that CreateOptionClass publishes
            // into.
            GreeksService objGreeksService = new GreeksService(objQuoteService);
            ClassTypeInfo objClassTypeInfo = CreateOptionClass(objQuoteService);
            objSymbolInfoService.AddClassTypeInfo(objClassTypeInfo);
            // SetReady is called only after AddClassTypeInfo, so the class is already in the
            // service when the service is marked ready.
            objSymbolInfoService.SetReady();
            LanguageSupport objLanguageSupport = new LanguageSupport();
            // Display texts stored by key. A lookup finds a text only by its exact key, so each
            // key is kept exactly as written, spelling included, and only the values are free
            // text.
            objLanguageSupport.Strings["VolCurveManager.OptionMonth"] = "Option month";
            objLanguageSupport.Strings["VolCurveManager.Underling"] = "Underlying";
            objLanguageSupport.Strings["VolCurveManager.UnderlingF"] = "Underlying(F)";
            objLanguageSupport.Strings["VolCurveManager.Straddle"] = "At-the-money straddle";
            objLanguageSupport.Strings["VolCurveManager.StraddleChg"] = "Straddle change (%)";
            objLanguageSupport.Strings["VolCurveManager.ATV"] = "At-the-money straddle time value";
            objLanguageSupport.Strings["VolCurveManager.ATVPercent"] = "Straddle time value change (%)";
            objLanguageSupport.Strings["ColorDialog.Determine"] = "OK";
            objLanguageSupport.Strings["ColorDialog.Cancel"] = "Cancel";
            objLanguageSupport.Strings["ColorDialog.Title"] = "Line style";
            objLanguageSupport.Strings["ColorDialog.Thickness"] = "Thickness";
            // The module is built before the view, and its instance is not kept. Plug-in code such
            // as the edit modifier reaches the services through VolCurveManagerModule's static
            // members, for example m_objEventPlatformFactory and m_objGreekServices.
            new VolCurveManagerModule(objEventPlatformFactory, objSymbolInfoService, objQuoteService, objGreeksService,
                objLanguageSupport, new CommonLogs(), new GlobalSetting());

            Application objApp = new Application();
            Window objMainWindow = new Window { Title = "VolCurveManager", Width = 1400, Height = 800 };
            // Resource lookups from anything inside the window, the view included, find these
            // brushes: red for up, lime green for down and black for plain text.
            objMainWindow.Resources["OM_FG_Up"] = Brushes.Red;
            objMainWindow.Resources["OM_FG_Down"] = Brushes.LimeGreen;
            objMainWindow.Resources["ForegroundColor"] = Brushes.Black;
            objApp.MainWindow = objMainWindow;
            // The view gets its MdiWindow here, and SetNewTabParameter later receives the same
            // instance.
            VolCurveManagerView objView = new VolCurveManagerView { MdiWindow = new MdiWindow() };
            objMainWindow.Content = objView;
            // SetNewTabParameter waits for Loaded, when the view is in the window and laid out.
            // Before layout the chart surface's ActualWidth and ActualHeight are 0, and its axes
            // map every value to pixel 0.
            objMainWindow.Loaded += (sender, e) => objView.SetNewTabParameter(objView.MdiWindow, objClassTypeInfo);
            // The view is disposed when the window closes, while Run has not yet returned.
            objMainWindow.Closed += (sender, e) => objView.Dispose();
            // Run blocks until the main window closes, and then Main returns.
            objApp.Run(objMainWindow);
        }

        /// <summary>
        /// One index option class: calls and puts at a few strikes in two months, their instrument
        /// records, and each month's data: the future's and the spread legs' quotes, each option's
        /// greeks (a smile), the future's volatility figures, historical volatilities and history rows.
        /// </summary>
        private static ClassTypeInfo CreateOptionClass(QuoteService objQuoteService)
        {
            // HOT is the first month. MonthList and SymbolInfoHashSet get their entries in the
            // loop below.
            ClassTypeInfo objInfo = new ClassTypeInfo { Code = "TXO", Name = "TAIEX Option", HOT = m_arrMonth[0], ExchangeInfo = new ExchangeInfo { Code = "TWF" } };
            // Today as an eight-digit yyyyMMdd integer; it is the trading day of every history row
            // and of the volatility greeks.
            int iDate = int.Parse(DateTime.Today.ToString("yyyyMMdd"));
            for (int iMonth = 0; iMonth < m_arrMonth.Length; iMonth++)
            {
                string strMonth = m_arrMonth[iMonth];
                // The month's future: every option of the month names it as its Underlying,
                // Underlying_F and Underlying_G.
                string strFuture = "TC.F.TWF.FITX." + strMonth;
                objInfo.MonthList.Add(strMonth);
                Util.AddInstrumentInfo(new InstrumentInfo { Symbol = strFuture, TickSize = "1", TradableTime = m_strTradableTime });
                foreach (string strCallPut in new[] { "C", "P" })
                {
                    foreach (int iStrike in m_arrStrike)
                    {
                        // Two months, two sides and five strikes give 20 option symbols. Each
                        // symbol joins TC.O.TWF.TXO, the month, C or P, and the strike with dots.
                        string strSymbol = $"TC.O.TWF.TXO.{strMonth}.{strCallPut}.{iStrike}";
                        objInfo.SymbolInfoHashSet.Add(new SettlementSymbolInfo { Symbol = strSymbol, Month = strMonth });
                        Util.AddInstrumentInfo(new InstrumentInfo
                        {
                            Symbol = strSymbol, Underlying = strFuture, Underlying_F = strFuture, Underlying_G = strFuture,
                            TickSize = "0.1", TradableTime = m_strTradableTime
                        });
                        // The call and the put at a strike get the same IV. The bid IV is 0.6
                        // below it and the ask IV 0.6 above it. The previous IV comes from the
                        // smile a day back, which is 0.3 lower.
                        double dIV = Smile(iMonth, iStrike, 0);
                        objQuoteService.PublishGreeksData(new GreeksData(strSymbol)
                        {
                            GreeksType = "REAL", CPIVString = Text(dIV), MIVString = Text(dIV), ImpVolString = Text(dIV), C0_ImpVolString = Text(dIV),
                            BIVString = Text(dIV - 0.6), SIVString = Text(dIV + 0.6), PreImpVolString = Text(Smile(iMonth, iStrike, 1))
                        });
                    }
                }
                // the future, and the spread legs the table asks for (A: GlobalFunction.GetUSymbol of the future, B: the underlying)
                objQuoteService.PublishQuoteData(Quote(strFuture, m_dFuturePrice, 18000, "50", "0.28%"));
                // Inserting at index 5, right after TC.F., gives TC.F.U_TWF.FITX followed by the
                // month. This leg trades 12 points above the future.
                objQuoteService.PublishQuoteData(Quote(strFuture.Insert(5, "U_"), m_dFuturePrice + 12, 18009, "53", "0.29%"));
                // Each future gets one Volatility greeks record that carries the month's summary
                // figures.
                objQuoteService.PublishGreeksData(CreateVolatilityGreeks(strFuture, iMonth, iDate));
                // Parts 1 and 2 split the historical volatility windows, with 7 windows in part 1
                // and 4 in part 2.
                for (int iPart = 1; iPart <= 2; iPart++)
                {
                    objQuoteService.PublishUserDefineData(CreateHistoricalVolatility(strFuture, iPart));
                }
                List<HistoryTickData> arrHistory = new List<HistoryTickData>();
                // Ninety one-minute rows from 00:46 to 02:15 UTC. The IV swings by up to 0.4
                // around the month's at-the-money IV, which is 20.50 for month 0 and 19.80 for
                // month 1.
                for (int iMinute = 1; iMinute <= 90; iMinute++)
                {
                    double dIV = Smile(iMonth, m_dFuturePrice, 0) + 0.4 * Math.Sin(iMinute / 15.0);
                    arrHistory.Add(new HistoryTickData
                    {
                        Date = iDate, Time = SessionTime(iMinute), Volatility = (long)(dIV / 100 * m_dPriceScale),
                        VolatilityString = Text(dIV), PreImpVolString = Text(Smile(iMonth, m_dFuturePrice, 1))
                    });
                }
                // The history is set once per future, after all 90 rows are built.
                objQuoteService.SetHistoryTickData(strFuture, arrHistory);
            }
            return objInfo;
        }

        /// <summary>A month's implied volatility (%) at a price: puts dearer than calls, both wings up; a day back for iDaysBack 1.</summary>
        private static double Smile(int iMonth, double dPrice, int iDaysBack)
        {
            // One unit of moneyness is 250 index points away from the future price, so strike
            // 17800 gives -1 and strike 18200 gives 0.6.
            double dMoneyness = (dPrice - m_dFuturePrice) / 250;
            // The linear term raises the low strikes, on the puts' side, and the square term
            // raises both wings. Each later month is 0.7 lower and a day back is 0.3 lower.
            // Example: month 1 at price 17900 today has moneyness -0.6, so 20.5 - 0.7 + 0.48 + 0.9
            // = 21.18.
            return 20.5 - 0.7 * iMonth - 0.3 * iDaysBack - 0.8 * dMoneyness + 2.5 * dMoneyness * dMoneyness;
        }

        /// <summary>
        /// Rounds to two decimals and uses the current culture's decimal separator.
        /// </summary>
        private static string Text(double dValue) => dValue.ToString("0.00");

        /// <summary>HHmmss in UTC, iMinute minutes into the session.</summary>
        private static int SessionTime(int iMinute) => (45 + iMinute) / 60 * 10000 + (45 + iMinute) % 60 * 100;

        /// <summary>
        /// The long fields hold the price times m_dPriceScale, and the text fields hold
        /// double.ToString of the price, so 18050 is shown as 18050. The reference price also
        /// serves as yesterday's close.
        /// </summary>
        private static QuoteData Quote(string strSymbol, double dPrice, double dReferencePrice, string strChange, string strChangePercent)
        {
            return new QuoteData
            {
                Symbol = strSymbol, TradingPrice = (long)(dPrice * m_dPriceScale), TradingPriceString = dPrice.ToString(),
                ReferencePrice = (long)(dReferencePrice * m_dPriceScale), ReferencePriceString = dReferencePrice.ToString(),
                YClosedPriceString = dReferencePrice.ToString(), ChangeString = strChange, ChangePercentString = strChangePercent
            };
        }

        /// <summary>
        /// A month's figures from its smile, as the platform's "Volatility" greeks of the future carry
        /// them: at-the-money IV, 25- and 10-delta wings (taken 150 and 300 points out), skews, tails,
        /// the next month's (far) IV, straddle, today's and yesterday's, and the days to expiry.
        /// </summary>
        private static GreeksData CreateVolatilityGreeks(string strFuture, int iMonth, int iDate)
        {
            // The option month's first day, parsed with the current culture because the provider
            // is null.
            DateTime objMonth = DateTime.ParseExact(m_arrMonth[iMonth], "yyyyMM", null);
            // The search starts on the 15th and steps to the first Wednesday. Days 15 to 21 hold
            // exactly one Wednesday, so the result is the month's third Wednesday.
            DateTime objExpiry = objMonth.AddDays(14);
            while (objExpiry.DayOfWeek != DayOfWeek.Wednesday)
                objExpiry = objExpiry.AddDays(1);
            // Calendar days from today to that expiry; both months lie after the current one, so
            // the count is positive.
            int iDays = (objExpiry - DateTime.Today).Days;
            // Trading days are estimated as five in seven with integer division: 40 calendar days
            // give 200 / 7 = 28.
            int iTradingDays = iDays * 5 / 7;
            // Yesterday's figures have one more day to expiry and use the smile a day back. That
            // shifts every IV by the same 0.3, so the skews and tails come out equal to today's
            // and their changes print as 0.00.
            double[] arrToday = Figures(iMonth, iDays, 0), arrYesterday = Figures(iMonth, iDays + 1, 1);
            string[] arrText = Array.ConvertAll(arrToday, Text), arrYText = Array.ConvertAll(arrYesterday, Text);
            Func<int, string> Change = i => Text(arrToday[i] - arrYesterday[i]);
            // Relative change in percent: today's ATM IV of 20.50 against yesterday's 20.20 gives
            // 1.49.
            Func<int, string> Percent = i => Text((arrToday[i] / arrYesterday[i] - 1) * 100);
            return new GreeksData(strFuture)
            {
                GreeksType = "Volatility", TradingDay = iDate, TradingHours = SessionTime(91), CalendarDays = iDays, TDate = iTradingDays,
                DTimeString = (iDays / 365.0).ToString("0.0000"), TDTimeString = (iTradingDays / 245.0).ToString("0.0000"),
                Volatility = (long)(arrToday[0] / 100 * m_dPriceScale), VolatilityString = arrText[0], VolatilityChangeString = Change(0), VolatilityChangePercentString = Percent(0),
                PreVolatility = (long)(arrYesterday[0] / 100 * m_dPriceScale), PreVolatilityString = arrYText[0], ImpVolString = arrText[0], PreImpVol = (long)(arrYesterday[0] / 100 * m_dPriceScale), PreImpVolString = arrYText[0],
                CIV25DString = arrText[1], PIV25DString = arrText[2], CIV10DString = arrText[3], PIV10DString = arrText[4],
                CSkewString = arrText[5], CSkewChangeString = Change(5), CSkewChangePercentString = Percent(5),
                PSkewString = arrText[6], PSkewChangeString = Change(6), PSkewChangePercentString = Percent(6),
                RCTRString = arrText[7], RPTRString = arrText[8], FIVString = arrText[9], FIVChangeString = Change(9), FIVChangePercentString = Percent(9),
                FCIV25String = arrText[10], FPIV25String = arrText[11],
                StraddleDollarString = arrText[12], StraddleDollarChangeString = Change(12), StraddleChangePercentString = Percent(12),
                ATVDollarString = arrText[13], ATVDollarChangedString = Change(13), ATVChangedPercentString = Percent(13),
                YCIV25DString = arrYText[1], YPIV25DString = arrYText[2], YCIV10DString = arrYText[3], YPIV10DString = arrYText[4], YCSkewString = arrYText[5], YPSkewString = arrYText[6],
                YRCTRString = arrYText[7], YRPTRString = arrYText[8], YFIVString = arrYText[9], YFCIV25String = arrYText[10], YFPIV25String = arrYText[11],
                YStraddleDollarString = arrYText[12], YATVDollarString = arrYText[13],
                // the European model's and the user curve's figures: this example prices both as its smile
                E0_ImpVolString = arrText[0], E0_CIV25DString = arrText[1], E0_PIV25DString = arrText[2], E0_CIV10DString = arrText[3], E0_PIV10DString = arrText[4], E0_CSkewString = arrText[5],
                E0_PSkewString = arrText[6], E0_RCTRString = arrText[7], E0_RPTRString = arrText[8], E0_FIVString = arrText[9], E0_FCIV25String = arrText[10], E0_FPIV25String = arrText[11],
                C0_ImpVolString = arrText[0], C0_CIV25DString = arrText[1], C0_PIV25DString = arrText[2], C0_CIV10DString = arrText[3], C0_PIV10DString = arrText[4], C0_CSkewString = arrText[5],
                C0_PSkewString = arrText[6], C0_RCTRString = arrText[7], C0_RPTRString = arrText[8], C0_FIVString = arrText[9], C0_FCIV25String = arrText[10], C0_FPIV25String = arrText[11]
            };
        }

        /// <summary>ATM, CIV25, PIV25, CIV10, PIV10, CSkew, PSkew, CTail, PTail, FIV, FCIV25, FPIV25, straddle, straddle time value.</summary>
        private static double[] Figures(int iMonth, int iDays, int iDaysBack)
        {
            // The far month is the next month. Month 1 is the last one, so it is its own far month
            // and its FIV equals its ATM IV.
            int iFar = Math.Min(iMonth + 1, m_arrMonth.Length - 1);
            double dATM = Smile(iMonth, m_dFuturePrice, iDaysBack), dCIV25 = Smile(iMonth, m_dFuturePrice + 150, iDaysBack), dPIV25 = Smile(iMonth, m_dFuturePrice - 150, iDaysBack);
            double dCIV10 = Smile(iMonth, m_dFuturePrice + 300, iDaysBack), dPIV10 = Smile(iMonth, m_dFuturePrice - 300, iDaysBack);
            // The straddle is approximated as 0.8 times F times the IV times the square root of
            // the years to expiry. Month 0 with 30 days gives about 0.8 x 18050 x 0.205 x 0.2867 =
            // 848.7; that is the time value, and the straddle figure adds 50 to it.
            double dStraddle = 0.8 * m_dFuturePrice * dATM / 100 * Math.Sqrt(Math.Max(iDays, 1) / 365.0);
            return new[] { dATM, dCIV25, dPIV25, dCIV10, dPIV10, dCIV25 - dATM, dPIV25 - dATM, dCIV10 - dCIV25, dPIV10 - dPIV25,
                Smile(iFar, m_dFuturePrice, iDaysBack), Smile(iFar, m_dFuturePrice + 150, iDaysBack), Smile(iFar, m_dFuturePrice - 150, iDaysBack), dStraddle + 50, dStraddle };
        }

        /// <summary>The table's user-define rows for a future: part 1 the 5- to 80-day windows, part 2 the 90- to 245-day ones; close-to-close, EWMA and Yang-Zhang.</summary>
        private static UserDefineData CreateHistoricalVolatility(string strFuture, int iPart)
        {
            // Part 1 fills slots 1 to 7 with the 5- to 80-day windows, and part 2 reuses slots 1
            // to 4 for the 90- to 245-day windows.
            int[] arrWindow = iPart == 1 ? new[] { 5, 10, 20, 30, 40, 60, 80 } : new[] { 90, 120, 180, 245 };
            // Each measure grows with log10 of the window: the 20-day window gives 19.20
            // close-to-close, 18.90 EWMA and 18.70 Yang-Zhang.
            string[] arrHV = Array.ConvertAll(arrWindow, iWindow => Text(14 + 4 * Math.Log10(iWindow)));
            string[] arrEWMA = Array.ConvertAll(arrWindow, iWindow => Text(15 + 3 * Math.Log10(iWindow)));
            string[] arrYZ = Array.ConvertAll(arrWindow, iWindow => Text(13.5 + 4 * Math.Log10(iWindow)));
            // The part number ends the symbol, so a future's two parts are two separate
            // user-define records aimed at the same future.
            UserDefineData objData = new UserDefineData { Symbol = $"UD.AEQ.VolCurveManager.{strFuture}.{iPart}", TargetSymbol = strFuture };
            for (int i = 0; i < arrWindow.Length; i++)
            {
                // Slot i+1 is set by property name through reflection. GetProperty returns null
                // for a name UserDefineData does not have, and the SetValue call then throws.
                typeof(UserDefineData).GetProperty("RTHV" + (i + 1) + "String").SetValue(objData, arrHV[i]);
                typeof(UserDefineData).GetProperty("HV_EWMA" + (i + 1) + "String").SetValue(objData, arrEWMA[i]);
                typeof(UserDefineData).GetProperty("HV_YZ" + (i + 1) + "String").SetValue(objData, arrYZ[i]);
            }
            return objData;
        }
    }
}
