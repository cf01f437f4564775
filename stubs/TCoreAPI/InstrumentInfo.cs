// Stand-in for the TCore API's instrument record: the facts VolCurveManager reads of an
// instrument, handed in by the host part through Util.AddInstrumentInfo.
namespace TCoreAPI
{
    public class InstrumentInfo
    {
        public string Symbol { get; set; } = "";

        public string Underlying { get; set; } = "";

        public string Underlying_F { get; set; } = "";

        /// <summary>The quoted underlying, asked for as "Underlying.G".</summary>
        public string Underlying_G { get; set; } = "";

        public string TickSize { get; set; } = "";

        /// <summary>Trading sessions in UTC, "HH:mm~HH:mm;HH:mm~HH:mm".</summary>
        public string TradableTime { get; set; } = "";

        /// <summary>Stock-split adjustment mark, "" when the contract is not adjusted.</summary>
        public string SetPRIADJ { get; set; } = "";
    }
}
