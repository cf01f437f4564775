/*
 * Keeps an indexed list of line colors, starting with a fixed palette. Reading past the end grows
 * the list by cycling through its first entries. Writing past the end pads the gap with red. The
 * whole list can be saved to a comma-separated string and loaded back from one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace VolCurveManager.Utilities
{
    /// <summary>
    /// Color管理者
    /// </summary>
    public class ColorManager
    {
        /// <summary>
        /// 预设色列表
        /// </summary>
        private List<Color> m_arrColor = new List<Color>();

        /// <summary>
        /// 预设色数量
        /// </summary>
        private readonly int m_iDefaultColor;

        /// <summary>
        /// Constructor
        /// </summary>
        public ColorManager()
        {
            // List order is the index order, so the first line gets the first color, the second
            // line the second, and so on.
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF2196f3"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff3a00"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff6d00"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF26c6da"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFfbc02d"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF673ab7"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFaa00ff"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF4caf50"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF00bfa5"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFff5252"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FFf48fb1"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF82b1ff"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF902525"));
            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString("#FF0B7BAF"));

            // The palette size is fixed here and used as the cycle length in GetColor, even after
            // SetColorList makes the list longer.
            this.m_iDefaultColor = this.m_arrColor.Count;
        }

        /// <summary>
        /// 以编号取得颜色
        /// </summary>
        /// <param name="iIndex"></param>
        /// <returns></returns>
        public Color GetColor(int iIndex)
        {
            // iIndex must not be negative, because a negative value passes this check and reaches
            // the indexer.
            if (this.m_arrColor.Count > iIndex)
            {
                return this.m_arrColor[iIndex];
            }

            // The list grows until iIndex exists, and each new entry copies the entry at Count
            // modulo the palette size. With 14 defaults, GetColor(15) adds a copy of entry 0
            // (Count becomes 15), then a copy of entry 1 (Count becomes 16), and returns the color
            // at entry 1. Customized entries below 14 are copied too.
            for (int i = iIndex - this.m_arrColor.Count; i > -1; i--)
            {
                this.m_arrColor.Add(this.m_arrColor[this.m_arrColor.Count % this.m_iDefaultColor]);
            }
            return this.m_arrColor[iIndex];
        }

        /// <summary>
        /// 设定颜色
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="color"></param>
        public void SetColor(int iIndex, Color color)
        {
            if (this.m_arrColor.Count <= iIndex)
            {
                // Pads with red so that iIndex exists. With Count 14, SetColor(16, c) adds three
                // reds, so indices 14 and 15 stay red and GetColor no longer cycles them.
                for (int i = iIndex - this.m_arrColor.Count + 1; i > 0; i--)
                {
                    this.m_arrColor.Add(Colors.Red);
                }
            }

            this.m_arrColor[iIndex] = color;
        }

        /// <summary>
        /// 取得所有颜色
        /// </summary>
        /// <returns></returns>
        public string GetColorList()
        {
            try
            {
                var arrColor = new List<string>();
                for (int i = 0; i < this.m_arrColor.Count; i++)
                {
                    // Color.ToString gives "#AARRGGBB", which ColorConverter in SetColorList can
                    // parse back.
                    arrColor.Add(this.m_arrColor[i].ToString());
                }
                return string.Join(",", arrColor);
            }
            catch (Exception)
            {
            }
            // Any exception during formatting gives an empty string instead of a partial list.
            return "";
        }

        /// <summary>
        /// 設定所有顏色
        /// </summary>
        /// <param name="strColorList"></param>
        public void SetColorList(string strColorList)
        {
            try
            {
                // A null or empty string leaves the current colors unchanged.
                if (string.IsNullOrEmpty(strColorList) == false)
                {
                    var arrColor = strColorList.Split(',');
                    for (int i = 0; i < arrColor.Length; i++)
                    {
                        // Entries overwrite by position, and any extra ones are appended; the list
                        // never shrinks, so entries beyond the string's length keep their old
                        // colors.
                        if (this.m_arrColor.Count > i)
                        {
                            // A color that will not parse throws, and the catch ends the loop, so
                            // the entries before it stay applied and the rest are skipped.
                            this.m_arrColor[i] = (Color)ColorConverter.ConvertFromString(arrColor[i]);
                        }
                        else
                        {
                            this.m_arrColor.Add((Color)ColorConverter.ConvertFromString(arrColor[i]));
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public Color CalculateForegroundColor(Color background)
        {
            // Integer average of the channels, ignoring alpha: (128,128,128) averages to 128 and
            // gives black, while (127,127,127) gives white.
            int iAverage = (background.R + background.G + background.B) / 3;
            return iAverage > 127 ? Colors.Black : Colors.White;
        }
    }
}
