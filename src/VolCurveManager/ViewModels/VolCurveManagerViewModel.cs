/*
 * View model for one product window: Initial copies the month list, code, name and exchange code
 * from a ClassTypeInfo, stores the unique key and logs the call. Log lines carry the code and key
 * so windows can be told apart.
 */
using Prism.Mvvm;
using Puzzle.Predefine.Domains;
using System.Collections.Generic;

namespace VolCurveManager.ViewModels
{
    public class VolCurveManagerViewModel : BindableBase
    {
        /// <summary>
        /// 唯一碼
        /// </summary>
        public int UniKey { get; set; }

        /// <summary>
        /// 月份列表
        /// </summary>
        public List<string> MonthList { get; set; }

        /// <summary>
        /// 商品名稱
        /// </summary>
        public string VarietyName { get; set; } = "";

        /// <summary>
        /// 商品代號
        /// </summary>
        public string VarietyNameCode { get; set; } = "";

        /// <summary>
        /// 交易所
        /// </summary>
        public string Exchange { get; set; } = "";

        /// <summary>
        /// Constructor
        /// </summary>
        public VolCurveManagerViewModel()
        {
        }

        /// <summary>
        /// 初始設定
        /// </summary>
        /// <param name="objInfo"></param>
        /// <param name="iUniKey"></param>
        public void Initial(ClassTypeInfo objInfo, int iUniKey)
        {
            this.MonthList = objInfo.MonthList;
            this.VarietyNameCode = objInfo.Code;
            this.VarietyName = objInfo.Name;
            // ExchangeInfo must not be null, or this throws before UniKey is set.
            this.Exchange = objInfo.ExchangeInfo.Code;

            // UniKey is set before WriteLog so the log line carries it.
            this.UniKey = iUniKey;
            // With no message, this logs only the caller name, for example
            // "[CODE-3][VolCurveManagerViewModel]Initial() ".
            this.WriteLog();
        }

        /// <summary>
        /// 寫Log
        /// </summary>
        /// <param name="strMsg"></param>
        /// <param name="bIsException"></param>
        private void WriteLog(string strMsg = "", bool bIsException = false, [System.Runtime.CompilerServices.CallerMemberName] string strCallerName = "")
        {
            // CallerMemberName fills strCallerName with the calling method's name when the caller
            // leaves it out.
            VolCurveManagerModule.WriteLog(string.Format("[{0}-{1}][VolCurveManagerViewModel]{2}() {3}", this.VarietyNameCode, this.UniKey, strCallerName, strMsg), bIsException);
        }
    }
}
