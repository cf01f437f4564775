// Stand-ins for the Puzzle platform's services (the platform is a host program): plain working
// implementations of the interfaces the plug-in's module is handed, for the host example and the
// tests. They keep what they are sent and raise their events with the data the host part hands them.
using System;
using System.Collections.Generic;
using System.Linq;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace Puzzle.Services
{
    /// <summary>One channel: delivers each Publish to every subscriber of the channel.</summary>
    public class EventPlatform : IEventPlatform
    {
        private readonly List<Action<object>> m_arrSubscriber = new List<Action<object>>();

        public void Subscribe(Action<object> objAction)
        {
            lock (m_arrSubscriber) m_arrSubscriber.Add(objAction);
        }

        public void Unsubscribe(Action<object> objAction)
        {
            lock (m_arrSubscriber) m_arrSubscriber.Remove(objAction);
        }

        public void Publish()
        {
            Publish(null);
        }

        public void Publish(object obj)
        {
            Action<object>[] arrSubscriber;
            lock (m_arrSubscriber) arrSubscriber = m_arrSubscriber.ToArray();
            foreach (Action<object> objAction in arrSubscriber)
            {
                objAction(obj);
            }
        }
    }

    /// <summary>Returns the same channel for the same name.</summary>
    public class EventPlatformFactory : IEventPlatformFactory
    {
        private readonly Dictionary<string, EventPlatform> m_mapChannel = new Dictionary<string, EventPlatform>();

        public IEventPlatform FetchEventPlatform(string strChannel)
        {
            lock (m_mapChannel)
            {
                if (!m_mapChannel.TryGetValue(strChannel, out EventPlatform objChannel))
                {
                    m_mapChannel[strChannel] = objChannel = new EventPlatform();
                }
                return objChannel;
            }
        }
    }

    /// <summary>Records each subscription call; raises its events with the data handed to it, a subscription with the symbol's latest.</summary>
    public class QuoteService : IQuoteService
    {
        private readonly Dictionary<string, List<HistoryTickData>> m_mapHistoryTick = new Dictionary<string, List<HistoryTickData>>();
        private readonly Dictionary<string, List<MatchListData>> m_mapMatchList = new Dictionary<string, List<MatchListData>>();
        private readonly Dictionary<string, QuoteData> m_mapQuote = new Dictionary<string, QuoteData>();
        private readonly Dictionary<string, GreeksData> m_mapGreeks = new Dictionary<string, GreeksData>();

        /// <summary>Every Sub/UnSub call, as "Name symbol".</summary>
        public List<string> Calls { get; } = new List<string>();

        public event Action<string> OnSubSecurityClear;
        public event Action<string, QuoteData> OnQuoteData;
        public event Action<string, GreeksData> OnGreeksData;
        public event Action<string, UserDefineData> OnUserDefineData;
        public event Action<string, int, int, int> OnHistoryTickData;
        public event Action<string, int, int, int> OnMatchListData;

        /// <summary>Hands in a symbol's quote: raised now, and again to each later subscription of the symbol.</summary>
        public void PublishQuoteData(QuoteData objData)
        {
            lock (m_mapQuote) m_mapQuote[objData.Symbol] = objData;
            OnQuoteData?.Invoke(objData.Symbol, objData);
        }

        /// <summary>Hands in a symbol's greeks: raised now, and again to each later subscription of the symbol.</summary>
        public void PublishGreeksData(GreeksData objData)
        {
            lock (m_mapGreeks) m_mapGreeks[objData.Symbol] = objData;
            OnGreeksData?.Invoke(objData.Symbol, objData);
        }

        public void PublishUserDefineData(UserDefineData objData) => OnUserDefineData?.Invoke(objData.Symbol, objData);

        public void ClearSubSecurity(string strSymbol) => OnSubSecurityClear?.Invoke(strSymbol);

        /// <summary>Hands in a symbol's history rows, answered when its history is subscribed.</summary>
        public void SetHistoryTickData(string strSymbol, List<HistoryTickData> arrData)
        {
            lock (m_mapHistoryTick) m_mapHistoryTick[strSymbol] = arrData;
        }

        /// <summary>Hands in a symbol's match-list rows, answered when its match list is subscribed.</summary>
        public void SetMatchListData(string strSymbol, List<MatchListData> arrData)
        {
            lock (m_mapMatchList) m_mapMatchList[strSymbol] = arrData;
        }

        public void SubSymbol(string strSymbol)
        {
            Record("SubSymbol", strSymbol);
            QuoteData objData;
            lock (m_mapQuote) m_mapQuote.TryGetValue(strSymbol, out objData);
            if (objData != null)
                OnQuoteData?.Invoke(strSymbol, objData);
        }

        public void SubGreeks(string strSymbol, string strGreeksType)
        {
            Record("SubGreeks", strSymbol);
            GreeksData objData;
            lock (m_mapGreeks) m_mapGreeks.TryGetValue(strSymbol, out objData);
            if (objData != null)
                OnGreeksData?.Invoke(strSymbol, objData);
        }

        public void UnSubSymbol(string strSymbol) => Record("UnSubSymbol", strSymbol);
        public void SubUserDefine(string strSymbol, string strParam) => Record("SubUserDefine", strSymbol);
        public void UnSubUserDefine(string strSymbol, string strParam) => Record("UnSubUserDefine", strSymbol);
        public void UnSubGreeks(string strSymbol, string strGreeksType) => Record("UnSubGreeks", strSymbol);
        public void UnSubMatchList(string strSymbol, int iStartTime, int iEndTime) => Record("UnSubMatchList", strSymbol);
        public void UnSubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType) => Record("UnSubHistoryTick", strSymbol);

        public void SubMatchList(string strSymbol, int iStartTime, int iEndTime)
        {
            Record("SubMatchList", strSymbol);
            OnMatchListData?.Invoke(strSymbol, iStartTime, iEndTime, Rows(m_mapMatchList, strSymbol).Count);
        }

        public void SubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType)
        {
            Record("SubHistoryTick", strSymbol);
            OnHistoryTickData?.Invoke(strSymbol, iStartTime, iEndTime, Rows(m_mapHistoryTick, strSymbol).Count);
        }

        public MatchListData GetMatchListData(string strSymbol, int iStartTime, int iEndTime, int iIndex)
        {
            List<MatchListData> arrData = Rows(m_mapMatchList, strSymbol);
            return iIndex >= 0 && iIndex < arrData.Count ? arrData[iIndex] : null;
        }

        public HistoryTickData GetHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iIndex)
        {
            List<HistoryTickData> arrData = Rows(m_mapHistoryTick, strSymbol);
            return iIndex >= 0 && iIndex < arrData.Count ? arrData[iIndex] : null;
        }

        private static List<T> Rows<T>(Dictionary<string, List<T>> mapData, string strSymbol)
        {
            lock (mapData) return mapData.TryGetValue(strSymbol, out List<T> arrData) ? arrData : new List<T>();
        }

        private void Record(string strCall, string strSymbol)
        {
            lock (Calls) Calls.Add(strCall + " " + strSymbol);
        }
    }

    /// <summary>Keeps the custom greek settings and the spreads it is sent.</summary>
    public class GreeksService : IGreeksService
    {
        public List<string> CustomGreekSettings { get; } = new List<string>();

        public Dictionary<string, SpreadSetting> Spreads { get; } = new Dictionary<string, SpreadSetting>();

        public void SetCustomGreekSetting(string strSetting)
        {
            lock (CustomGreekSettings) CustomGreekSettings.Add(strSetting);
        }

        public void EditSpread(SpreadSetting objSetting)
        {
            lock (Spreads) Spreads[objSetting.Symbol] = objSetting;
        }
    }

    /// <summary>Answers from the class infos handed to it; raises ServiceReady when made ready.</summary>
    public class SymbolInfoService : ISymbolInfoService
    {
        private readonly List<ClassTypeInfo> m_arrClassTypeInfo = new List<ClassTypeInfo>();

        public event Action ServiceReady;

        public bool IsSymbolInfoServiceReady { get; private set; }

        public void AddClassTypeInfo(ClassTypeInfo objInfo)
        {
            lock (m_arrClassTypeInfo) m_arrClassTypeInfo.Add(objInfo);
        }

        public void SetReady()
        {
            IsSymbolInfoServiceReady = true;
            ServiceReady?.Invoke();
        }

        public ClassTypeInfo GetClassTypeInfo(string strExchange, string strVarietyCode, string strSymbolType)
        {
            lock (m_arrClassTypeInfo)
            {
                return m_arrClassTypeInfo.FirstOrDefault(objInfo => objInfo.ExchangeInfo?.Code == strExchange && objInfo.Code == strVarietyCode);
            }
        }
    }

    /// <summary>Writes each log line to the console.</summary>
    public class CommonLogs : ICommonLogs
    {
        public void Debug(object sender, string strMsg)
        {
            Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {strMsg}");
        }
    }

    /// <summary>Returns the string registered for a key, else the key.</summary>
    public class LanguageSupport : ILanguageSupport
    {
        public Dictionary<string, string> Strings { get; } = new Dictionary<string, string>();

        public string GetString(string strKey)
        {
            return Strings.TryGetValue(strKey, out string strValue) ? strValue : strKey;
        }
    }

    /// <summary>This machine's date and time, as the platform's server gives them.</summary>
    public class GlobalSetting : IGlobalSetting
    {
        public string GetServerDate() => DateTime.Now.ToString("yyyyMMdd");

        public string GetServerTime() => DateTime.Now.ToString("HH:mm:ss");
    }

    /// <summary>The platform's tabbed window: counts search-mask requests and records added tabs.</summary>
    public class MdiWindow : IMdiWindow
    {
        public int SearchMaskCount { get; private set; }

        public List<object> Tabs { get; } = new List<object>();

        public void ShowSearchMask() => SearchMaskCount++;

        public void AddTab(object parameter, string header, bool bIsSelected) => Tabs.Add(parameter);
    }
}
