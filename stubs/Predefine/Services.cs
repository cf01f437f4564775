// Stand-ins for the Puzzle platform's services (the platform is a host program): plain working
// implementations of the interfaces the plug-in's module is handed, for the host example and the
// tests. They raise their events with the data the host part hands them; the greeks service turns
// its spreads' legs into the spread symbols' quotes.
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

    /// <summary>Raises its events with the data handed to it; a subscription with the symbol's latest, as a feed sends a snapshot.</summary>
    public class QuoteService : IQuoteService
    {
        private readonly Dictionary<string, List<HistoryTickData>> m_mapHistoryTick = new Dictionary<string, List<HistoryTickData>>();
        private readonly Dictionary<string, List<MatchListData>> m_mapMatchList = new Dictionary<string, List<MatchListData>>();
        private readonly Dictionary<string, QuoteData> m_mapQuote = new Dictionary<string, QuoteData>();
        private readonly Dictionary<string, UserDefineData> m_mapUserDefine = new Dictionary<string, UserDefineData>();

        /// <summary>The latest greeks per symbol, per greeks type.</summary>
        private readonly Dictionary<string, Dictionary<string, GreeksData>> m_mapGreeks = new Dictionary<string, Dictionary<string, GreeksData>>();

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

        /// <summary>Hands in a symbol's greeks of one type: raised now, and again to each later subscription of the symbol and type.</summary>
        public void PublishGreeksData(GreeksData objData)
        {
            lock (m_mapGreeks)
            {
                if (!m_mapGreeks.TryGetValue(objData.Symbol, out Dictionary<string, GreeksData> mapType))
                    m_mapGreeks[objData.Symbol] = mapType = new Dictionary<string, GreeksData>();
                mapType[objData.GreeksType ?? ""] = objData;
            }
            OnGreeksData?.Invoke(objData.Symbol, objData);
        }

        /// <summary>Hands in a symbol's user-define data: raised now, and again to each later subscription of the symbol.</summary>
        public void PublishUserDefineData(UserDefineData objData)
        {
            lock (m_mapUserDefine) m_mapUserDefine[objData.Symbol] = objData;
            OnUserDefineData?.Invoke(objData.Symbol, objData);
        }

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

        /// <summary>The symbol's latest handed-in quote, or null.</summary>
        internal QuoteData GetQuoteData(string strSymbol)
        {
            lock (m_mapQuote) return m_mapQuote.TryGetValue(strSymbol, out QuoteData objData) ? objData : null;
        }

        public void SubSymbol(string strSymbol)
        {
            QuoteData objData = GetQuoteData(strSymbol);
            if (objData != null)
                OnQuoteData?.Invoke(strSymbol, objData);
        }

        /// <summary>Replays the symbol's latest greeks of the type asked for; of every type for "".</summary>
        public void SubGreeks(string strSymbol, string strGreeksType)
        {
            List<GreeksData> arrData = new List<GreeksData>();
            lock (m_mapGreeks)
            {
                if (m_mapGreeks.TryGetValue(strSymbol, out Dictionary<string, GreeksData> mapType))
                    arrData.AddRange(mapType.Where(objItem => string.IsNullOrEmpty(strGreeksType) || objItem.Key == strGreeksType).Select(objItem => objItem.Value));
            }
            foreach (GreeksData objData in arrData)
                OnGreeksData?.Invoke(strSymbol, objData);
        }

        public void SubUserDefine(string strSymbol, string strParam)
        {
            UserDefineData objData;
            lock (m_mapUserDefine) m_mapUserDefine.TryGetValue(strSymbol, out objData);
            if (objData != null)
                OnUserDefineData?.Invoke(strSymbol, objData);
        }

        public void UnSubSymbol(string strSymbol) { }
        public void UnSubUserDefine(string strSymbol, string strParam) { }
        public void UnSubGreeks(string strSymbol, string strGreeksType) { }
        public void UnSubMatchList(string strSymbol, int iStartTime, int iEndTime) { }
        public void UnSubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType) { }

        public void SubMatchList(string strSymbol, int iStartTime, int iEndTime)
        {
            OnMatchListData?.Invoke(strSymbol, iStartTime, iEndTime, Rows(m_mapMatchList, strSymbol).Count);
        }

        public void SubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType)
        {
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
    }

    /// <summary>
    /// Keeps the spreads it is sent and, as the platform does, raises each spread symbol's quote
    /// through the quote service, computed from its two legs' latest quotes with the spread's formula
    /// ("A.Price-B.Price" or "A.Price/B.Price"). It computes no greeks: a custom greek setting is taken and dropped.
    /// </summary>
    public class GreeksService : IGreeksService
    {
        /// <summary>Prices are whole numbers of this many parts of one.</summary>
        private const decimal m_dPriceScale = 10000000000;
        private readonly QuoteService m_objQuoteService;
        private readonly Dictionary<string, SpreadSetting> m_mapSpread = new Dictionary<string, SpreadSetting>();

        public GreeksService(QuoteService objQuoteService)
        {
            m_objQuoteService = objQuoteService;
            m_objQuoteService.OnQuoteData += OnLegQuoteData;
        }

        public void SetCustomGreekSetting(string strSetting)
        {
        }

        public void EditSpread(SpreadSetting objSetting)
        {
            lock (m_mapSpread) m_mapSpread[objSetting.Symbol] = objSetting;
            PublishSpread(objSetting);
        }

        private void OnLegQuoteData(string strSymbol, QuoteData objData)
        {
            List<SpreadSetting> arrSpread;
            lock (m_mapSpread) arrSpread = m_mapSpread.Values.Where(objItem => objItem.SymbolA == strSymbol || objItem.SymbolB == strSymbol).ToList();
            foreach (SpreadSetting objSetting in arrSpread)
                PublishSpread(objSetting);
        }

        private void PublishSpread(SpreadSetting objSetting)
        {
            QuoteData objA = m_objQuoteService.GetQuoteData(objSetting.SymbolA);
            QuoteData objB = m_objQuoteService.GetQuoteData(objSetting.SymbolB);
            if (objA == null || objB == null)
                return;
            m_objQuoteService.PublishQuoteData(new QuoteData
            {
                Symbol = objSetting.Symbol,
                TradingPrice = Calculate(objSetting.Formula, objA.TradingPrice, objB.TradingPrice),
                ReferencePrice = Calculate(objSetting.Formula, objA.ReferencePrice, objB.ReferencePrice)
            });
        }

        /// <summary>The formula on two leg prices; long.MinValue (no price) when a leg has none or the formula is unknown.</summary>
        private static long Calculate(string strFormula, long lA, long lB)
        {
            if (lA == long.MinValue || lB == long.MinValue)
                return long.MinValue;
            if (strFormula == "A.Price-B.Price")
                return lA - lB;
            if (strFormula == "A.Price/B.Price" && lB != 0)
                return (long)(lA / (decimal)lB * m_dPriceScale);
            return long.MinValue;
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

    /// <summary>The platform's tabbed window: a plain stand-in that shows no search mask and opens no tab.</summary>
    public class MdiWindow : IMdiWindow
    {
        public void ShowSearchMask()
        {
        }

        public void AddTab(object parameter, string header, bool bIsSelected)
        {
        }
    }
}
