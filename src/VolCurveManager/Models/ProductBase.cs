using VolCurveManager.Enums;

namespace VolCurveManager.Models
{
    /// <summary>
    /// Row fields shared by headers and data rows, all except FitType held as display strings.
    /// GlobalFunction.SetProductData and CopyProductData find these properties by name through
    /// reflection, so a rename still compiles but quietly stops the field being filled or copied.
    /// SetProductData only assigns strings, so FitType cannot be set that way.
    /// </summary>
    public class ProductBase
    {
        /// <summary>
        /// 摘要 (是否為擬合線)
        /// </summary>
        public FitType FitType { get; set; }

        /// <summary>
        /// 價格
        /// </summary>
        public string Price { get; set; }

        /// <summary>
        /// 隱含波動度
        /// </summary>
        public string IV { get; set; }

        /// <summary>
        /// P Sk雕乘
        /// </summary>
        public string PSkw { get; set; }

        /// <summary>
        /// P Sk雕乘
        /// </summary>
        public string PSkwChanged { get; set; }

        /// <summary>
        /// P Sk雕乘
        /// </summary>
        public string PSkwPercentageChanged { get; set; }

        /// <summary>
        /// C Sk雕乘
        /// </summary>
        public string CSkw { get; set; }

        /// <summary>
        /// C Sk雕乘
        /// </summary>
        public string CSkwChanged { get; set; }

        /// <summary>
        /// C Sk雕乘
        /// </summary>
        public string CSkwPercentageChanged { get; set; }

        /// <summary>
        /// 價差
        /// </summary>
        public string Spd { get; set; }

        /// <summary>
        /// 價差
        /// </summary>
        public string SpdPercent { get; set; }

        /// <summary>
        /// 天期數
        /// </summary>
        public string Days { get; set; }

        /// <summary>
        /// ATM vol
        /// </summary>
        public string ATV { get; set; }

        /// <summary>
        /// ATV
        /// </summary>
        public string ATVChanged { get; set; }

        /// <summary>
        /// ATV%
        /// </summary>
        public string ATVPercentageChanged { get; set; }

        /// <summary>
        /// Call 25D IV
        /// </summary>
        public string CIV25 { get; set; }

        /// <summary>
        /// Put 25D IV
        /// </summary>
        public string PIV25 { get; set; }

        /// <summary>
        /// Call 10D IV
        /// </summary>
        public string CIV10 { get; set; }

        /// <summary>
        /// Put 10D IV
        /// </summary>
        public string PIV10 { get; set; }

        /// <summary>
        /// 線在75%的IV值
        /// </summary>
        public string FIV { get; set; }

        /// <summary>
        /// FIV
        /// </summary>
        public string FIVChanged { get; set; }

        /// <summary>
        /// FIV%
        /// </summary>
        public string FIVPercentageChanged { get; set; }

        /// <summary>
        /// 線在50%的 Call 25D IV
        /// </summary>
        public string FCIV25 { get; set; }

        /// <summary>
        /// 線在50%的 Put 25D IV
        /// </summary>
        public string FPIV25 { get; set; }

        /// <summary>
        /// Call Tail
        /// </summary>
        public string CTail { get; set; }

        /// <summary>
        /// Put Tail
        /// </summary>
        public string PTail { get; set; }

        /// <summary>
        ///  Straddle
        /// </summary>
        public string Straddle { get; set; }

        /// <summary>
        /// HV5
        /// </summary>
        public string HV5 { get; set; }

        /// <summary>
        /// HV10
        /// </summary>
        public string HV10 { get; set; }

        /// <summary>
        /// HV20
        /// </summary>
        public string HV20 { get; set; }

        /// <summary>
        /// HV30
        /// </summary>
        public string HV30 { get; set; }

        /// <summary>
        /// HV40
        /// </summary>
        public string HV40 { get; set; }

        /// <summary>
        /// HV60
        /// </summary>
        public string HV60 { get; set; }

        /// <summary>
        /// HV80
        /// </summary>
        public string HV80 { get; set; }

        /// <summary>
        /// HV90
        /// </summary>
        public string HV90 { get; set; }

        /// <summary>
        /// HV120
        /// </summary>
        public string HV120 { get; set; }

        /// <summary>
        /// HV180
        /// </summary>
        public string HV180 { get; set; }

        /// <summary>
        /// HV245
        /// </summary>
        public string HV245 { get; set; }

        /// <summary>
        /// TDate, TDTime and DTime are on CopyProductData's list. FitType and the *Changed and
        /// *PercentageChanged fields are not, so a copy leaves the target's change values as they
        /// were.
        /// </summary>
        public string TDate {get;set;}
       
        public string TDTime { get; set; }

        public string DTime { get; set; }



        /// <summary>
        /// EWMA variants over the same eleven windows as HV, from 5 to 245. Each must also appear
        /// in CopyProductData's name list to be copied.
        /// </summary>
        public string HV5_EWMA { get; set; }

        public string HV10_EWMA { get; set; }

        public string HV20_EWMA { get; set; }

        public string HV30_EWMA { get; set; }

        public string HV40_EWMA { get; set; }

        public string HV60_EWMA { get; set; }

        public string HV80_EWMA { get; set; }

        public string HV90_EWMA { get; set; }

        public string HV120_EWMA { get; set; }

        public string HV180_EWMA { get; set; }

        public string HV245_EWMA { get; set; }



        /// <summary>
        /// YZ variants over the same eleven windows, under the same naming rule.
        /// </summary>
        public string HV5_YZ { get; set; }

        public string HV10_YZ { get; set; }

        public string HV20_YZ { get; set; }

        public string HV30_YZ { get; set; }

        public string HV40_YZ { get; set; }

        public string HV60_YZ { get; set; }

        public string HV80_YZ { get; set; }

        public string HV90_YZ { get; set; }

        public string HV120_YZ { get; set; }

        public string HV180_YZ { get; set; }

        public string HV245_YZ { get; set; }
    }
}
