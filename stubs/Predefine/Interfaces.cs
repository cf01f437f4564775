// Stand-in for the Puzzle platform's interfaces (Puzzle.Predefine.Interfaces, its Services.Quote,
// and Puzzle.Interfaces.Infrastructure): the services the platform hands the plug-in's module.
using System;
using Puzzle.Predefine.Domains;
using Puzzle.Predefine.Domains.Services.Quote;

namespace Puzzle.Predefine.Interfaces
{
    public interface IMdiWindow
    {
        void ShowSearchMask();

        void AddTab(object parameter, string header, bool bIsSelected);
    }

    public interface IMasterOpenWidget
    {
        void SetOpenParameter(OpenWidgetEventPlatformArgs openWidgetEventPlatformArgs);
    }

    public interface ILanguageSupport
    {
        string GetString(string strKey);
    }

    public interface IGlobalSetting
    {
        /// <summary>yyyyMMdd</summary>
        string GetServerDate();

        /// <summary>HH:mm:ss</summary>
        string GetServerTime();
    }
}

namespace Puzzle.Predefine.Interfaces.Services.Quote
{
    public interface ISymbolInfoService
    {
        event Action ServiceReady;

        bool IsSymbolInfoServiceReady { get; }

        ClassTypeInfo GetClassTypeInfo(string strExchange, string strVarietyCode, string strSymbolType);
    }

    public interface IQuoteService
    {
        event Action<string> OnSubSecurityClear;
        event Action<string, QuoteData> OnQuoteData;
        event Action<string, GreeksData> OnGreeksData;
        event Action<string, UserDefineData> OnUserDefineData;
        event Action<string, int, int, int> OnHistoryTickData;
        event Action<string, int, int, int> OnMatchListData;

        void SubSymbol(string strSymbol);
        void UnSubSymbol(string strSymbol);
        void SubUserDefine(string strSymbol, string strParam);
        void UnSubUserDefine(string strSymbol, string strParam);
        void SubGreeks(string strSymbol, string strGreeksType);
        void UnSubGreeks(string strSymbol, string strGreeksType);
        void SubMatchList(string strSymbol, int iStartTime, int iEndTime);
        void UnSubMatchList(string strSymbol, int iStartTime, int iEndTime);
        void SubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType);
        void UnSubHistoryTick(string strSymbol, int iStartTime, int iEndTime, string strGreeksType);
        MatchListData GetMatchListData(string strSymbol, int iStartTime, int iEndTime, int iIndex);
        HistoryTickData GetHistoryTickData(string strSymbol, int iStartTime, int iEndTime, int iIndex);
    }

    public interface IGreeksService
    {
        void SetCustomGreekSetting(string strSetting);

        void EditSpread(SpreadSetting objSetting);
    }
}

namespace Puzzle.Interfaces.Infrastructure
{
    public interface IEventPlatform
    {
        void Subscribe(Action<object> objAction);
        void Unsubscribe(Action<object> objAction);
        void Publish();
        void Publish(object obj);
    }

    public interface IEventPlatformFactory
    {
        IEventPlatform FetchEventPlatform(string strChannel);
    }

    public interface ICommonLogs
    {
        void Debug(object sender, string strMsg);
    }
}
