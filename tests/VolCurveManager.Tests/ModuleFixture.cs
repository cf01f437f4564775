using Puzzle.Services;

namespace VolCurveManager.Tests
{
    /// <summary>Starts the plug-in's module with the platform's stand-in services, as the host does.</summary>
    internal static class ModuleFixture
    {
        private static readonly object m_objLock = new object();

        public static void Start()
        {
            // Test classes may run in parallel, so the lock keeps two callers from both building
            // the module.
            lock (m_objLock)
            {
                if (VolCurveManagerModule.m_objGlobalSetting == null)
                {
                    // The same quote service also feeds the Greeks service.
                    QuoteService objQuoteService = new QuoteService();
                    new VolCurveManagerModule(new EventPlatformFactory(), new SymbolInfoService(), objQuoteService, new GreeksService(objQuoteService),
                        new LanguageSupport(), new CommonLogs(), new GlobalSetting());
                }
            }
        }
    }
}
