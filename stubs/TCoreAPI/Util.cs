// Stand-in for TCoreAPI.Util (TCore API): INI settings on a real file (one call at a time), price-change
// arithmetic, and instrument facts answered from the records the host part hands in.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace TCoreAPI
{
    public static class Util
    {
        private static readonly Dictionary<string, InstrumentInfo> m_mapInstrument = new Dictionary<string, InstrumentInfo>();

        /// <summary>One INI call at a time, so that a read never meets a write (the Windows INI calls do not throw).</summary>
        private static readonly object m_objIniLock = new object();

        /// <summary>Hands an instrument record in (the host part's data).</summary>
        public static void AddInstrumentInfo(InstrumentInfo objInfo)
        {
            lock (m_mapInstrument)
            {
                m_mapInstrument[objInfo.Symbol] = objInfo;
            }
        }

        public static InstrumentInfo GetInstrumentInfo(string strSymbol)
        {
            lock (m_mapInstrument)
            {
                return strSymbol != null && m_mapInstrument.TryGetValue(strSymbol, out InstrumentInfo objInfo) ? objInfo : new InstrumentInfo();
            }
        }

        public static string GetUnderlying(string strSymbol) => GetInstrumentInfo(strSymbol).Underlying;

        public static string GetUnderlying_F(string strSymbol) => GetInstrumentInfo(strSymbol).Underlying_F;

        /// <summary>One field of the record by its name ("SetPRIADJ", "Underlying.G", ...), "" when it has none.</summary>
        public static string GetSingleInstrumentInfo(string strKey, string strSymbol)
        {
            var objProperty = typeof(InstrumentInfo).GetProperty(strKey.Replace('.', '_'));
            return objProperty?.GetValue(GetInstrumentInfo(strSymbol)) as string ?? "";
        }

        /// <summary>value minus last as a string; colour 1 when it rose, 2 when it fell, 0 when it stayed.</summary>
        public static void GetPriceChangeStringAndColor(string strLast, string strValue, ref string strChanged, ref int iColor)
        {
            if (!decimal.TryParse(strLast, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal dLast)
                || !decimal.TryParse(strValue, NumberStyles.Float, CultureInfo.InvariantCulture, out decimal dValue))
            {
                return;
            }
            decimal dChanged = dValue - dLast;
            strChanged = dChanged.ToString(CultureInfo.InvariantCulture);
            iColor = dChanged > 0 ? 1 : (dChanged < 0 ? 2 : 0);
        }

        public static string ReadString(string strSection, string strKey, string strDefault, string strPath, string strEncoding, int iSize)
        {
            lock (m_objIniLock)
            {
                if (!File.Exists(strPath))
                {
                    return strDefault;
                }
                List<string> arrLine = new List<string>(File.ReadAllLines(strPath, Encoding.GetEncoding(strEncoding)));
                int iIndex = FindKey(arrLine, strSection, strKey, out _);
                if (iIndex == -1)
                {
                    return strDefault;
                }
                string strValue = arrLine[iIndex].Substring(arrLine[iIndex].IndexOf('=') + 1).Trim();
                return strValue.Length < iSize ? strValue : strValue.Substring(0, iSize - 1);
            }
        }

        public static void WriteString(string strSection, string strKey, string strValue, string strPath, string strEncoding)
        {
            lock (m_objIniLock)
            {
                Encoding objEncoding = Encoding.GetEncoding(strEncoding);
                List<string> arrLine = File.Exists(strPath) ? new List<string>(File.ReadAllLines(strPath, objEncoding)) : new List<string>();
                int iIndex = FindKey(arrLine, strSection, strKey, out int iSectionEnd);
                if (iIndex != -1)
                {
                    arrLine[iIndex] = strKey + "=" + strValue;
                }
                else if (iSectionEnd != -1)
                {
                    arrLine.Insert(iSectionEnd, strKey + "=" + strValue);
                }
                else
                {
                    arrLine.Add("[" + strSection + "]");
                    arrLine.Add(strKey + "=" + strValue);
                }
                File.WriteAllLines(strPath, arrLine, objEncoding);
            }
        }

        /// <summary>Line of the key in the section, or -1; iSectionEnd is where the section's lines end (-1 when there is no such section).</summary>
        private static int FindKey(List<string> arrLine, string strSection, string strKey, out int iSectionEnd)
        {
            iSectionEnd = -1;
            bool bInSection = false;
            for (int i = 0; i < arrLine.Count; i++)
            {
                string strLine = arrLine[i].Trim();
                if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                {
                    bInSection = string.Equals(strLine.Substring(1, strLine.Length - 2).Trim(), strSection, System.StringComparison.OrdinalIgnoreCase);
                    if (bInSection)
                    {
                        iSectionEnd = i + 1;
                    }
                    continue;
                }
                if (!bInSection || strLine.Length == 0)
                {
                    continue;
                }
                iSectionEnd = i + 1;
                int iEqual = strLine.IndexOf('=');
                if (iEqual > 0 && string.Equals(strLine.Substring(0, iEqual).Trim(), strKey, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
