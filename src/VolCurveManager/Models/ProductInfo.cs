using Prism.Mvvm;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace VolCurveManager.Models
{
    /// <summary>
    /// 商品資訊
    /// </summary>
    class ProductInfo
    {
        /// <summary>
        /// 欄位顯示設定
        /// </summary>
        public List<bool> ColumnVisibility { get; set; }

        /// <summary>
        /// 資料來源
        /// </summary>
        public ObservableCollection<BindableBase> ItemsSource { get; set; }
    }
}
