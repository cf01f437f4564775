/*
 * Holds the named parts of a dot-separated symbol; GlobalFunction.ParseTCoreSymbol fills it from
 * the symbol's fields.
 */
namespace VolCurveManager.Models
{
    public class TCoreSymbolInfo
    {
        public string Month { get; set; }

        public string Strike { get; set; }

        public string Type { get; set; }

        public string Exchange { get; set; }

        public string Variety { get; set; }

        public string CallPut { get; set; }
    }
}
