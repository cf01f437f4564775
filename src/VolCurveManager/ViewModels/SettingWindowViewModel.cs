/*
 * Keeps a per-month pricing model choice for one variety in the user setting file, under the key
 * "PricingModel_{variety code}_{month}" in the "VolCurveManager" section. Initial stores its
 * inputs and selects the first month, which makes SetData load that month's stored value into
 * PricingModelIndex. The PricingModelIndex setter then calls SaveSetting, which writes only when
 * the value differs from what is stored. A real change also goes to SetCustomGreekSetting, which
 * sends a subscribe or unsubscribe request for the month's underlying and resubscribes the
 * matching Volatility greeks.
 */
using Puzzle.Predefine.Interfaces.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows;
using VolCurveManager.Utilities;
using Puzzle.Predefine.Domains;
using System.Windows.Controls;
using Puzzle.Predefine.Command;
using System.Windows.Threading;
using Puzzle.Interfaces.Infrastructure;
using TCoreAPI;
using Newtonsoft.Json.Linq;
using VolCurveManager.Models;

namespace VolCurveManager.ViewModels
{
    class SettingWindowViewModel : BindableBase
    {
        /// <summary>
        /// Both services are read once from static module fields when the instance is constructed.
        /// </summary>
        IQuoteService m_objQuoteService = VolCurveManagerModule.m_objQuoteService;
        IGreeksService m_objGreekServices = VolCurveManagerModule.m_objGreekServices;
        private int m_iPricingModelIndex = 0;
        /// <summary>
        /// -1 means no month is selected; SetData and SaveSetting do nothing while the index stays
        /// negative.
        /// </summary>
        private int m_iMonthIndex = -1;
        private string m_strVarietyNameCode = "";
        private int m_iUniKey;
        private List<string> m_arrMonthList = new List<string>();
        private List<string> m_arrSubGreeks = new List<string>();
        /// <summary>
        /// Maps a month string to the value sent in the Sub/Unsub request; months without an entry
        /// skip that request.
        /// </summary>
        private Dictionary<string, string> m_mapUnderlyingF = new Dictionary<string, string>();
        public List<string> MonthList
        {
            get { return m_arrMonthList; }
            set
            {
                if (m_arrMonthList == value)
                {
                    return;

                }
                m_arrMonthList = value;
                RaisePropertyChanged(nameof(MonthList));
            }
        }
        /// <summary>
        /// A new index loads that month's stored pricing model before notifying, so
        /// PricingModelIndex already matches the month when the view refreshes; assigning the same
        /// index loads nothing.
        /// </summary>
        public int MonthIndex
        {
            get { return m_iMonthIndex; }
            set
            {
                if (m_iMonthIndex == value)
                {
                    return;

                }
                m_iMonthIndex = value;
                SetData();
                RaisePropertyChanged(nameof(MonthIndex));
            }
        }

        /// <summary>
        /// Assigning a different value persists it through SaveSetting; assigning the same value
        /// returns early, so nothing is written or sent.
        /// </summary>
        public int PricingModelIndex
        {
            get { return m_iPricingModelIndex; }
            set
            {
                if (m_iPricingModelIndex == value)
                {
                    return;
                }
                m_iPricingModelIndex = value;
                SaveSetting();
                RaisePropertyChanged(nameof(PricingModelIndex));
            }
        }
        /// <summary>
        /// The lists and map are kept by reference. Selecting index 0 triggers the load only if
        /// MonthIndex was not already 0, and an empty month list leaves the index unchanged.
        /// </summary>
        public void Initial(string strVarietyNameCode, int iUniKey, List<string> arrMonth, List<string> arrSubGreeks, Dictionary<string, string> mapUnderlyingF)
        {
            m_strVarietyNameCode = strVarietyNameCode;
            m_iUniKey = iUniKey;
            MonthList = arrMonth;
            m_arrSubGreeks = arrSubGreeks;
            m_mapUnderlyingF = mapUnderlyingF;
            if (arrMonth.Count > 0)
            {
                MonthIndex = 0;
            }
        }
        /// <summary>
        /// Reading before writing keeps the load path quiet: when SetData assigns a value just read
        /// from the file, the texts match and nothing is sent. If the stored text is not an
        /// integer, SetData assigns 0, "0" differs from that text, and 0 is written and sent.
        /// </summary>
        private void SaveSetting()
        {
            if (MonthIndex < 0)
            {
                return;
            }
            string strMonth = MonthList[MonthIndex];
            if (!String.IsNullOrEmpty(m_strVarietyNameCode) && !String.IsNullOrEmpty(strMonth))
            {
                string strOldPricingModeSetting = Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                if (strOldPricingModeSetting != PricingModelIndex.ToString())
                {
                    Util.WriteString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, PricingModelIndex.ToString(), GlobalDefine.USER_SETTING_PATH, "utf-8");
                    SetCustomGreekSetting(strMonth);
                }
            }

        }
        private void SetData()
        {
            if (MonthIndex < 0)
            {
                return;
            }
            string strMonth = MonthList[MonthIndex];
            if (!String.IsNullOrEmpty(m_strVarietyNameCode) && !String.IsNullOrEmpty(strMonth))
            {
                string strPricingModel = Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                // A missing key reads as "0", and text that is not an integer also ends up as
                // model 0.
                if (int.TryParse(strPricingModel, out int iPricingModelIndex))
                {
                    PricingModelIndex = iPricingModelIndex;
                }
                else
                {
                    PricingModelIndex = 0;
                }
            }

        }
        /// <summary>
        /// The stored model is reread here rather than passed in. Model "0" unsubscribes the
        /// underlying and any other value subscribes it, e.g. a nonzero model yields the compact
        /// JSON {"RequestFunc":"Extend","Sub":"&lt;mapped value&gt;"}.
        /// </summary>
        private void SetCustomGreekSetting(string strMonth)
        {
            if (m_mapUnderlyingF.ContainsKey(strMonth))
            {
                string strPricingModel = Util.ReadString("VolCurveManager", "PricingModel_" + m_strVarietyNameCode + "_" + strMonth, "0", GlobalDefine.USER_SETTING_PATH, "utf-8", 1024);
                string strSend;
                JObject objSub = new JObject();
                objSub.Add("RequestFunc", "Extend");
                if (strPricingModel == "0")
                {
                    objSub.Add("Unsub", m_mapUnderlyingF[strMonth]);
                }
                else
                {
                    objSub.Add("Sub", m_mapUnderlyingF[strMonth]);
                }
                strSend = objSub.ToString(Newtonsoft.Json.Formatting.None);
                m_objGreekServices.SetCustomGreekSetting(strSend);
                WriteLog(strSend ?? "", false, nameof(SetCustomGreekSetting));
            }

            // This runs whether or not the month had a map entry. Each entry containing ".20"
            // followed by the month, e.g. ".202406" for month "2406", is unsubscribed and then
            // subscribed again for Volatility.
            for (int i = 0; i < m_arrSubGreeks.Count; i++)
            {
                if (m_arrSubGreeks[i].Contains(".20" + strMonth))
                {
                    m_objQuoteService.UnSubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog("UnSubGreeks:" + m_arrSubGreeks[i], false, nameof(SetCustomGreekSetting));
                    m_objQuoteService.SubGreeks(m_arrSubGreeks[i], "Volatility");
                    WriteLog("SubGreeks:" + m_arrSubGreeks[i], false, nameof(SetCustomGreekSetting));
                }
            }
        }
        /// <summary>
        /// CallerMemberName fills strCallerName with the calling method, giving lines such as
        /// "[code-key][SettingWindowViewModel]SaveSetting() message".
        /// </summary>
        private void WriteLog(string strMsg = "", bool bIsException = false, [CallerMemberName] string strCallerName = "")
        {
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][{2}]{3}() {4}", m_strVarietyNameCode, m_iUniKey, this.GetType().Name, strCallerName, strMsg), bIsException);
        }

    }
}
