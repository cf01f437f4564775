/*
 * Pairs a symbol string with a free-form parameter string.
 */
namespace VolCurveManager.Models
{
    /// <summary>
    /// 用戶自定義資訊
    /// </summary>
    class UserDefineInfo
    {
        public string Symbol { get; set; }
       
        public string Param { get; set; }
    }
}
