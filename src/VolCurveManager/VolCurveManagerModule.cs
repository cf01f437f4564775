/*
 * Stores the platform services handed to the constructor in public static fields, so other classes
 * reach them without a reference to the module. It also sends log lines to the common log service.
 * The fields are null until a module is constructed, and each new construction overwrites all of
 * them.
 */
using System;
using Puzzle.Interfaces.Infrastructure;
using Puzzle.Predefine.Interfaces;
using Puzzle.Predefine.Interfaces.Services.Quote;

namespace VolCurveManager
{
    /// <summary>
    /// 波動率曲線工具模組: 平台建立時交付其服務, 供各元件使用
    /// </summary>
    public class VolCurveManagerModule
    {
        #region Define
        public static ISymbolInfoService m_objSymbolInfoService = null;
        public static IQuoteService m_objQuoteService = null;
        public static IGreeksService m_objGreekServices = null;
        public static IEventPlatformFactory m_objEventPlatformFactory = null;
        public static ILanguageSupport m_objLanguageSupport = null;
        public static ICommonLogs m_objCommonLogs = null;
        public static IGlobalSetting m_objGlobalSetting = null;
        /// <summary>
        /// The constructor never sets this field, so it keeps its value of false unless assigned
        /// directly.
        /// </summary>
        public static bool m_bIsDebugMode = false;
        #endregion

        #region Constructor
        public VolCurveManagerModule(IEventPlatformFactory objEventPlatformFactory, ISymbolInfoService objSymbolInfoService, IQuoteService objQuoteService,
            IGreeksService objGreekServices, ILanguageSupport objLanguageSupport, ICommonLogs objCommonLogs, IGlobalSetting objGlobalSetting)
        {
            m_objEventPlatformFactory = objEventPlatformFactory;
            m_objSymbolInfoService = objSymbolInfoService;
            m_objQuoteService = objQuoteService;
            m_objGreekServices = objGreekServices;
            m_objLanguageSupport = objLanguageSupport;
            m_objCommonLogs = objCommonLogs;
            m_objGlobalSetting = objGlobalSetting;
        }
        #endregion

        #region Log
        /// <summary>
        /// 寫Log
        /// </summary>
        public static void WriteLog(string strMsg, bool bIsException)
        {
            // All exceptions from logging are swallowed, including the NullReferenceException
            // raised when no module has been constructed yet, so WriteLog never throws into its
            // callers.
            try
            {
                // Exception lines get the prefix "[Exception]". The sender passed is always the
                // module type, not the class that called WriteLog.
                m_objCommonLogs.Debug(typeof(VolCurveManagerModule), (bIsException ? "[Exception]" : "") + strMsg);
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
