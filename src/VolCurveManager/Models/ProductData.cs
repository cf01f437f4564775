/*
 * A ProductBase row that adds flags for showing, editing and selection, plus a ChangedType for the
 * quote's direction of change.
 */
using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    public class ProductData : ProductBase
    {
        /// <summary>
        /// 顯示中
        /// </summary>
        public bool IsShow { get; set; }

        /// <summary>
        /// 允許編輯
        /// </summary>
        public bool IsEditable { get; set; }

        /// <summary>
        /// 編輯中
        /// </summary>
        public bool IsEdit { get; set; }

        public bool IsSelected { get; set; }

        /// <summary>
        /// A ChangedType value, the kind that ChangedColorConverter turns into a brush.
        /// </summary>
        public ChangedType QuoteChangedType { get; set; }
    }
}
