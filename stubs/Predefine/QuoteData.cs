// Stand-in for the Puzzle platform's quote data classes (Puzzle.Predefine.Domains.Services.Quote):
// plain data holders with the fields VolCurveManager reads; the host part fills them.
namespace Puzzle.Predefine.Domains.Services.Quote
{
    public enum SymbolType
    {
        OPTION
    }

    public class QuoteData
    {
        public string ChangePercentString { get; set; }
        public string ChangeString { get; set; }
        public long ReferencePrice { get; set; }
        public string ReferencePriceString { get; set; }
        public string Symbol { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
        public string YClosedPriceString { get; set; }
    }

    public class GreeksData
    {
        public GreeksData(string strSymbol)
        {
            Symbol = strSymbol;
        }

        public string ATVChangedPercentString { get; set; }
        public string ATVDollarChangedString { get; set; }
        public string ATVDollarString { get; set; }
        public string BIVString { get; set; }
        public string C0_CIV10DString { get; set; }
        public string C0_CIV25DString { get; set; }
        public string C0_CSkewString { get; set; }
        public string C0_FCIV25String { get; set; }
        public string C0_FIVString { get; set; }
        public string C0_FPIV25String { get; set; }
        public string C0_ImpVolString { get; set; }
        public string C0_PIV10DString { get; set; }
        public string C0_PIV25DString { get; set; }
        public string C0_PSkewString { get; set; }
        public string C0_RCTRString { get; set; }
        public string C0_RPTRString { get; set; }
        public string CIV10DString { get; set; }
        public string CIV25DString { get; set; }
        public string CPIVString { get; set; }
        public string CSkewChangePercentString { get; set; }
        public string CSkewChangeString { get; set; }
        public string CSkewString { get; set; }
        public int CalendarDays { get; set; }
        public string DTimeString { get; set; }
        public string E0_CIV10DString { get; set; }
        public string E0_CIV25DString { get; set; }
        public string E0_CSkewString { get; set; }
        public string E0_FCIV25String { get; set; }
        public string E0_FIVString { get; set; }
        public string E0_FPIV25String { get; set; }
        public string E0_ImpVolString { get; set; }
        public string E0_PIV10DString { get; set; }
        public string E0_PIV25DString { get; set; }
        public string E0_PSkewString { get; set; }
        public string E0_RCTRString { get; set; }
        public string E0_RPTRString { get; set; }
        public string FCIV25String { get; set; }
        public string FIVChangePercentString { get; set; }
        public string FIVChangeString { get; set; }
        public string FIVString { get; set; }
        public string FPIV25String { get; set; }
        public string GreeksType { get; set; }
        public string ImpVolString { get; set; }
        public string MIVString { get; set; }
        public string PIV10DString { get; set; }
        public string PIV25DString { get; set; }
        public string PSkewChangePercentString { get; set; }
        public string PSkewChangeString { get; set; }
        public string PSkewString { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PreVolatility { get; set; }
        public string PreVolatilityString { get; set; }
        public string RCTRString { get; set; }
        public string RPTRString { get; set; }
        public string SIVString { get; set; }
        public string StraddleChangePercentString { get; set; }
        public string StraddleDollarChangeString { get; set; }
        public string StraddleDollarString { get; set; }
        public string Symbol { get; set; }
        public string TDTimeString { get; set; }
        public long TDate { get; set; }
        public int TradingDay { get; set; }
        public int TradingHours { get; set; }
        public long Volatility { get; set; }
        public string VolatilityChangePercentString { get; set; }
        public string VolatilityChangeString { get; set; }
        public string VolatilityString { get; set; }
        public string YATVDollarString { get; set; }
        public string YCIV10DString { get; set; }
        public string YCIV25DString { get; set; }
        public string YCSkewString { get; set; }
        public string YFCIV25String { get; set; }
        public string YFIVString { get; set; }
        public string YFPIV25String { get; set; }
        public string YPIV10DString { get; set; }
        public string YPIV25DString { get; set; }
        public string YPSkewString { get; set; }
        public string YRCTRString { get; set; }
        public string YRPTRString { get; set; }
        public string YStraddleDollarString { get; set; }
    }

    public class HistoryTickData
    {
        public string ATVString { get; set; }
        public long CPIV { get; set; }
        public string CPIVString { get; set; }
        public long CallD { get; set; }
        public int Date { get; set; }
        public long PreImpVol { get; set; }
        public string PreImpVolString { get; set; }
        public long PutD { get; set; }
        public int Time { get; set; }
        public long Volatility { get; set; }
        public string VolatilityString { get; set; }
    }

    public class MatchListData
    {
        public int Date { get; set; }
        public int FilledTime { get; set; }
        public long TradingPrice { get; set; }
        public string TradingPriceString { get; set; }
    }

    public class UserDefineData
    {
        public string HV_EWMA1String { get; set; }
        public string HV_EWMA2String { get; set; }
        public string HV_EWMA3String { get; set; }
        public string HV_EWMA4String { get; set; }
        public string HV_EWMA5String { get; set; }
        public string HV_EWMA6String { get; set; }
        public string HV_EWMA7String { get; set; }
        public string HV_YZ1String { get; set; }
        public string HV_YZ2String { get; set; }
        public string HV_YZ3String { get; set; }
        public string HV_YZ4String { get; set; }
        public string HV_YZ5String { get; set; }
        public string HV_YZ6String { get; set; }
        public string HV_YZ7String { get; set; }
        public string RTHV1String { get; set; }
        public string RTHV2String { get; set; }
        public string RTHV3String { get; set; }
        public string RTHV4String { get; set; }
        public string RTHV5String { get; set; }
        public string RTHV6String { get; set; }
        public string RTHV7String { get; set; }
        public string Symbol { get; set; }
        public string TargetSymbol { get; set; }
    }

    public class SpreadSetting
    {
        public string Formula { get; set; }
        public string Symbol { get; set; }
        public string SymbolA { get; set; }
        public string SymbolB { get; set; }
        public string SymbolName { get; set; }
    }
}
