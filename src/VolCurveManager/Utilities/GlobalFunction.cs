/*
 * Static helpers shared across the module: resource lookup, symbol and time parsing, formatting by
 * tick size, and reflection-based copying of product fields by property name. Lookups and
 * reflection failures are mostly swallowed and turned into null, an empty string or a default.
 * Time helpers read the server date and time from the module's global settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using VolCurveManager.Enums;
using VolCurveManager.Models;

namespace VolCurveManager.Utilities
{
    static class GlobalFunction
    {
        /// <summary>
        /// Any exception, such as a missing key or no main window, comes back as null, and
        /// LegendTypeToString relies on that.
        /// </summary>
        public static object GetResource(string strName)
        {
            try
            {
                return Application.Current.MainWindow.FindResource(strName);
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// mapSetting must not be null; a stored value is returned as is, even if it is null or
        /// empty.
        /// </summary>
        public static string GetSafeMapData(Dictionary<string, string> mapSetting, string strKey, string strDefault)
        {
            if (mapSetting.ContainsKey(strKey))
            {
                return mapSetting[strKey];
            }
            return strDefault;
        }

        /// <summary>
        /// Fields are taken by position after splitting on '.'; the first segment is ignored. For
        /// "A.O.EX.VAR.M1.C.1.5", Type is O, Exchange EX, Variety VAR, Month M1 and CallPut C.
        /// </summary>
        public static TCoreSymbolInfo ParseTCoreSymbol(string strSymbol)
        {
            if (string.IsNullOrEmpty(strSymbol))
            {
                return null;
            }

            var info = new TCoreSymbolInfo();
            var arrSplit = strSymbol.Split(new char[] { '.' });

            if (arrSplit.Length > 1) info.Type = arrSplit[1];
            if (arrSplit.Length > 2) info.Exchange = arrSplit[2];
            if (arrSplit.Length > 3) info.Variety = arrSplit[3];
            if (arrSplit.Length > 4) info.Month = arrSplit[4];
            if (arrSplit.Length > 5) info.CallPut = arrSplit[5];
            if (arrSplit.Length > 6)
            {
                // The strike is the rest of the symbol after the call or put marker, so a strike
                // with dots stays whole: ".C.1" is found, 3 is added, and Strike becomes "1.5".
                var iSubStringPos = strSymbol.IndexOf(".C." + arrSplit[6]);
                if (iSubStringPos == -1)
                {
                    iSubStringPos = strSymbol.IndexOf(".P." + arrSplit[6]);
                }
                iSubStringPos += 3;

                info.Strike = strSymbol.Substring(iSubStringPos);
            }

            return info;
        }

        /// <summary>
        /// iDate is read as yyyyMMdd and iTime as HHmmss, taken as UTC and converted to local time.
        /// If both are zero or parsing fails, the result is the server's current time and the
        /// return value is false.
        /// </summary>
        public static bool GetLocalTime(int iDate, int iTime, out DateTime objDateTime)
        {
            try
            {
                if (iDate != 0 || iTime != 0)
                {
                    string strDate = iDate.ToString();
                    string strTime = "";
                    if (strDate.Length >= 8)
                    {
                        // Only strings of 8 or more digits are reformatted with slashes; shorter
                        // ones go to DateTime.Parse unchanged.
                        strDate = strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2);
                    }
                    // Splits the packed time: 93005 gives 9, 30 and 5, which format as "09:30:05".
                    strTime = String.Format("{0:00}:{1:00}:{2:00}", (iTime / 10000) % 100, (iTime / 100) % 100, iTime % 100);
                    var dtUtc = DateTime.SpecifyKind(DateTime.Parse(strDate + ' ' + strTime), DateTimeKind.Utc);
                    objDateTime = dtUtc.ToLocalTime();
                    return true;
                }
            }
            catch (Exception)
            {
            }

            // GetTimeNow is outside the try, so an error there reaches the caller.
            objDateTime = GlobalFunction.GetTimeNow();
            return false;
        }

        public static bool IsStockSplit(string strSymbol)
        {
            // Any SetPRIADJ value other than the empty string returns true.
            if (TCoreAPI.Util.GetInstrumentInfo(strSymbol).SetPRIADJ != "")
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Drops the first two characters, so a six-character month keeps its last four; a value of
        /// exactly two characters gives "".
        /// </summary>
        public static string ConvertMonthToDisplay(string strMonth)
        {
            if (string.IsNullOrEmpty(strMonth) || strMonth.Length < 2)
            {
                return "";
            }

            return strMonth.Substring(2, strMonth.Length - 2);
        }

        /// <summary>
        /// 設定商品資訊
        /// </summary>
        /// <param name="objSource"></param>
        /// <param name="strKey"></param>
        /// <param name="strValue"></param>
        public static void SetProductData(object objSource,string strKey, string strValue)
        {
            try
            {
                // Sets a public property by name through reflection; a missing name does nothing.
                var type = objSource.GetType();
                var info = type.GetProperty(strKey);

                // Only string-typed properties accept the value; for other types SetValue throws
                // and the catch ignores it.
                info?.SetValue(objSource, strValue);
            }
            catch
            { 
            }
        }

        /// <summary>
        /// 複製商品資訊
        /// </summary>
        /// <param name="objDestination"></param>
        /// <param name="objSource"></param>
        public static void CopyProductData(object objDestination,object objSource)
        {
            // Only the names listed are copied, so fields like PSkwChanged or ATVChanged are not
            // copied. A name is skipped unless both objects have that property.
            CopyPropertyData(objDestination, objSource, "Price");
            CopyPropertyData(objDestination, objSource, "IV");
            CopyPropertyData(objDestination, objSource, "PSkw");
            CopyPropertyData(objDestination, objSource, "CSkw");
            CopyPropertyData(objDestination, objSource, "Spd");
            CopyPropertyData(objDestination, objSource, "SpdPercent");
            CopyPropertyData(objDestination, objSource, "SpdChangedType");
            CopyPropertyData(objDestination, objSource, "Days");
            CopyPropertyData(objDestination, objSource, "ATV");
            CopyPropertyData(objDestination, objSource, "CIV25");
            CopyPropertyData(objDestination, objSource, "PIV25");
            CopyPropertyData(objDestination, objSource, "CIV10");
            CopyPropertyData(objDestination, objSource, "PIV10");
            CopyPropertyData(objDestination, objSource, "FIV");
            CopyPropertyData(objDestination, objSource, "FCIV25");
            CopyPropertyData(objDestination, objSource, "FPIV25");
            CopyPropertyData(objDestination, objSource, "CTail");
            CopyPropertyData(objDestination, objSource, "PTail");
            CopyPropertyData(objDestination, objSource, "Straddle");
            CopyPropertyData(objDestination, objSource, "HV5");
            CopyPropertyData(objDestination, objSource, "HV10");
            CopyPropertyData(objDestination, objSource, "HV20");
            CopyPropertyData(objDestination, objSource, "HV30");
            CopyPropertyData(objDestination, objSource, "HV40");
            CopyPropertyData(objDestination, objSource, "HV60");
            CopyPropertyData(objDestination, objSource, "HV80");
            CopyPropertyData(objDestination, objSource, "HV90");
            CopyPropertyData(objDestination, objSource, "HV120");
            CopyPropertyData(objDestination, objSource, "HV180");
            CopyPropertyData(objDestination, objSource, "HV245");
            CopyPropertyData(objDestination, objSource, "TDate");
            CopyPropertyData(objDestination, objSource, "TDTime");
            CopyPropertyData(objDestination, objSource, "DTime");        
            CopyPropertyData(objDestination, objSource, "HV5_EWMA");
            CopyPropertyData(objDestination, objSource, "HV10_EWMA");
            CopyPropertyData(objDestination, objSource, "HV20_EWMA");
            CopyPropertyData(objDestination, objSource, "HV30_EWMA");
            CopyPropertyData(objDestination, objSource, "HV40_EWMA");
            CopyPropertyData(objDestination, objSource, "HV60_EWMA");
            CopyPropertyData(objDestination, objSource, "HV80_EWMA");
            CopyPropertyData(objDestination, objSource, "HV90_EWMA");
            CopyPropertyData(objDestination, objSource, "HV120_EWMA");
            CopyPropertyData(objDestination, objSource, "HV180_EWMA");
            CopyPropertyData(objDestination, objSource, "HV245_EWMA");
            CopyPropertyData(objDestination, objSource, "HV5_YZ");
            CopyPropertyData(objDestination, objSource, "HV10_YZ");
            CopyPropertyData(objDestination, objSource, "HV20_YZ");
            CopyPropertyData(objDestination, objSource, "HV30_YZ");
            CopyPropertyData(objDestination, objSource, "HV40_YZ");
            CopyPropertyData(objDestination, objSource, "HV60_YZ");
            CopyPropertyData(objDestination, objSource, "HV80_YZ");
            CopyPropertyData(objDestination, objSource, "HV90_YZ");
            CopyPropertyData(objDestination, objSource, "HV120_YZ");
            CopyPropertyData(objDestination, objSource, "HV180_YZ");
            CopyPropertyData(objDestination, objSource, "HV245_YZ");
        }

        /// <summary>
        /// 複製商品某屬性資料
        /// </summary>
        /// <param name="objDestination"></param>
        /// <param name="objSource"></param>
        /// <param name="strPropertyName"></param>
        private static void CopyPropertyData(object objDestination, object objSource, string strPropertyName)
        {
            // Unlike SetProductData, there is no catch here, so properties of the same name but
            // incompatible types make SetValue throw to the caller.
            var destinationType = objDestination.GetType();
            var sourceType = objSource.GetType();
            var destinationInfo = destinationType.GetProperty(strPropertyName);
            var sourceInfo = sourceType.GetProperty(strPropertyName);

            if (destinationInfo != null && sourceInfo != null)
            {
                destinationInfo.SetValue(objDestination, sourceInfo.GetValue(objSource));
            }
        }

        /// <summary>
        /// Returns the localized legend name from resources, or the enum name when the resource is
        /// missing or the value is not one of the three listed.
        /// </summary>
        public static string LegendTypeToString(Legend enumType)
        {
            object objLegendType = null;
            switch (enumType)
            {
                case Legend.Settle:
                    objLegendType = GlobalFunction.GetResource("VolCurveManager.Settle");
                    break;
                case Legend.Historical:
                    objLegendType =  GlobalFunction.GetResource("VolCurveManager.Historical");
                    break;
                case Legend.User:
                    objLegendType = GlobalFunction.GetResource("VolCurveManager.User");
                    break;
                default:
                    break;
            }
            if (objLegendType == null)
            {
                return enumType.ToString();
            }
            // A resource that exists but is not a string gives null here.
            return objLegendType as string;
        }

        public static string ConvertValueByTickSize(decimal dValue, decimal dTickSize)
        {
            // The number of decimals comes from the tick size's text: 0.05 gives 2, so 12.3 prints
            // as "12.30". Decimal keeps its scale, so 0.50 also gives 2, and 1 gives "f0".
            var tickSizeParts = dTickSize.ToString().Split('.');
            var decimalPoint = 0;

            if (tickSizeParts.Length > 1)
            {
                decimalPoint = tickSizeParts[1].Length;
            }

            return dValue.ToString(string.Format("f{0}", decimalPoint));
        }

        public static string GetUSymbol(string strSymbolF, string strUnderlying)
        {
            //現貨也要轉掛牌型強制轉換報表時才抓的到現貨價格
            if (strUnderlying.Contains("TC.S."))
            {
                // Symbols with a "TC.S." underlying come back unchanged, with no "U_" added.
                return strSymbolF;
            }

            if (strSymbolF.IndexOf("U_") == -1)
            {
                // Inserts at a fixed offset of 5, so "TC.F.EX.VAR" becomes "TC.F.U_EX.VAR"; a
                // symbol shorter than 5 characters throws.
                strSymbolF = strSymbolF.Insert(5, "U_");
                return strSymbolF;
            }
            return strSymbolF;
        }

        public static DateTime GetTimeNow()
        {
            var strDate = VolCurveManagerModule.m_objGlobalSetting.GetServerDate();
            var strTime = VolCurveManagerModule.m_objGlobalSetting.GetServerTime();
            // The server date must be an 8-digit yyyyMMdd string; the result has unspecified kind
            // and is not converted.
            return DateTime.Parse(strDate.Substring(0, 4) + "/" + strDate.Substring(4, 2) + "/" + strDate.Substring(6, 2) + " " + strTime);
        }

        private static Dictionary<string, bool> m_mapIsHoliday { get; set; } = new Dictionary<string, bool>();
    }
}
