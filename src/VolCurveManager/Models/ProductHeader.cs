using System.Windows.Media;
using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    /// <summary>
    /// Header row state: expand, lock, button enabling, hot flag and month display flags, plus
    /// change fields that ProductData lacks. IsSelected is its own property, not shared with
    /// ProductData.
    /// </summary>
    public class ProductHeader:ProductBase
    {
        /// <summary>
        /// 收折
        /// </summary>
        public bool IsExpand { get; set; }

        /// <summary>
        /// 鎖定
        /// </summary>
        public bool IsLock { get; set; }

        /// <summary>
        /// 可查詢
        /// </summary>
        public bool IsSelected { get; set; }

        /// <summary>
        /// 存檔可用
        /// </summary>
        public bool SaveIsEnabled { get; set; }

        /// <summary>
        /// 刪除可用
        /// </summary>
        public bool DeleteIsEnabled { get; set; }

        /// <summary>
        /// 編輯可用
        /// </summary>
        public bool EditIsEnabled { get; set; }

        /// <summary>
        /// 是否為HOT商品
        /// </summary>
        public bool IsHot { get; set; }

        /// <summary>
        /// 是否顯示月份
        /// </summary>
        public bool IsShowMonth { get; set; }

        /// <summary>
        /// Checkbox可用
        /// </summary>
        public bool IsShowMonthEnable { get; set; }

        /// <summary>
        /// 到期日
        /// </summary>
        public string Expiry { get; set; }
     
        /// <summary>
        /// 價格變動
        /// </summary>
        public string PriceChanged { get; set; }

        /// <summary>
        /// IV變動
        /// </summary>
        public string IVChanged { get; set; }
        
        /// <summary>
        /// IV變動
        /// </summary>
        public string IVValueChanged { get; set; }

        /// <summary>
        /// None of the change strings or ChangedType fields here are on CopyProductData's list, so
        /// copying values into a header leaves them untouched. Through ChangedColorConverter, any
        /// ChangedType other than Up or Down shows grey.
        /// </summary>
        public string IVPercentageChanged { get; set; }

        /// <summary>
        /// Quote變動
        /// </summary>
        public string QuoteChanged { get; set; }

        /// <summary>
        /// Quote %變動
        /// </summary>
        public string QuotePercentageChanged { get; set; }

        /// <summary>
        /// Straddle變動
        /// </summary>
        public string StraddleChanged { get; set; }

        /// <summary>
        /// Straddle%變動
        /// </summary>
        public string StraddlePercentageChanged { get; set; }


        /// <summary>
        /// IV變動型態
        /// </summary>
        public ChangedType IVValueChangedType { get; set; }

        /// <summary>
        /// 價格變動型態
        /// </summary>
        public ChangedType PriceChangedType { get; set; }

        /// <summary>
        /// 到期日文字顏色
        /// </summary>
        public SolidColorBrush ExpiryColor { get; set; }
    }
}
