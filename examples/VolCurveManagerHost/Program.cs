// The host's part, as the Puzzle platform would play it: makes the platform's services (the
// stand-ins in stubs/), hands them one option class, creates the plug-in's module and opens the
// widget for that class in a window. Runs on Windows (WPF).
using System;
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
        private static readonly string[] m_arrMonth = { "202701", "202702" };
        private static readonly int[] m_arrStrike = { 17800, 17900, 18000, 18100, 18200 };

        [STAThread]
        public static void Main()
        {
            EventPlatformFactory objEventPlatformFactory = new EventPlatformFactory();
            SymbolInfoService objSymbolInfoService = new SymbolInfoService();
            QuoteService objQuoteService = new QuoteService();
            ClassTypeInfo objClassTypeInfo = CreateOptionClass(objQuoteService);
            objSymbolInfoService.AddClassTypeInfo(objClassTypeInfo);
            objSymbolInfoService.SetReady();
            LanguageSupport objLanguageSupport = new LanguageSupport();
            objLanguageSupport.Strings["VolCurveManager.OptionMonth"] = "Option month";
            objLanguageSupport.Strings["VolCurveManager.Underling"] = "Underlying";
            objLanguageSupport.Strings["VolCurveManager.UnderlingF"] = "Underlying(F)";
            new VolCurveManagerModule(objEventPlatformFactory, objSymbolInfoService, objQuoteService, new GreeksService(objQuoteService),
                objLanguageSupport, new CommonLogs(), new GlobalSetting());

            Application objApp = new Application();
            Window objMainWindow = new Window { Title = "VolCurveManager", Width = 1400, Height = 800 };
            objMainWindow.Resources["OM_FG_Up"] = Brushes.Red;
            objMainWindow.Resources["OM_FG_Down"] = Brushes.LimeGreen;
            objMainWindow.Resources["ForegroundColor"] = Brushes.Black;
            objApp.MainWindow = objMainWindow;
            VolCurveManagerView objView = new VolCurveManagerView { MdiWindow = new MdiWindow() };
            objMainWindow.Content = objView;
            objMainWindow.Loaded += (sender, e) => objView.SetNewTabParameter(objView.MdiWindow, objClassTypeInfo);
            objMainWindow.Closed += (sender, e) => objView.Dispose();
            objApp.Run(objMainWindow);
        }

        /// <summary>
        /// One index option class: calls and puts at a few strikes in two months, their instrument
        /// records, and each month's futures quote.
        /// </summary>
        private static ClassTypeInfo CreateOptionClass(QuoteService objQuoteService)
        {
            ClassTypeInfo objInfo = new ClassTypeInfo { Code = "TXO", Name = "TAIEX Option", HOT = m_arrMonth[0], ExchangeInfo = new ExchangeInfo { Code = "TWF" } };
            foreach (string strMonth in m_arrMonth)
            {
                string strFuture = "TC.F.TWF.FITX." + strMonth;
                objInfo.MonthList.Add(strMonth);
                Util.AddInstrumentInfo(new InstrumentInfo { Symbol = strFuture, TickSize = "1", TradableTime = "00:00~23:59" });
                foreach (string strCallPut in new[] { "C", "P" })
                {
                    foreach (int iStrike in m_arrStrike)
                    {
                        string strSymbol = $"TC.O.TWF.TXO.{strMonth}.{strCallPut}.{iStrike}";
                        objInfo.SymbolInfoHashSet.Add(new SettlementSymbolInfo { Symbol = strSymbol, Month = strMonth });
                        Util.AddInstrumentInfo(new InstrumentInfo
                        {
                            Symbol = strSymbol, Underlying = strFuture, Underlying_F = strFuture, Underlying_G = strFuture,
                            TickSize = "0.1", TradableTime = "00:00~23:59"
                        });
                    }
                }
                objQuoteService.PublishQuoteData(new QuoteData
                {
                    Symbol = strFuture, TradingPriceString = "18050", YClosedPriceString = "18000", ReferencePriceString = "18000",
                    ChangeString = "50", ChangePercentString = "0.28%"
                });
            }
            return objInfo;
        }
    }
}
