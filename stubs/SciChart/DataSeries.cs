// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): series that really
// keep their points, with the members VolCurveManager calls.
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        int Count { get; }

        IList XValues { get; }

        IList YValues { get; }
    }

    public class XyDataSeries<TX, TY> : IDataSeries
    {
        private readonly List<TX> m_arrX = new List<TX>();
        private readonly List<TY> m_arrY = new List<TY>();

        public string SeriesName { get; set; }

        public int Count => m_arrX.Count;

        public IList<TX> XValues => m_arrX;

        public IList<TY> YValues => m_arrY;

        IList IDataSeries.XValues => m_arrX;

        IList IDataSeries.YValues => m_arrY;

        public void Append(TX x, TY y)
        {
            m_arrX.Add(x);
            m_arrY.Add(y);
        }

        public void Append(IEnumerable<TX> arrX, IEnumerable<TY> arrY)
        {
            m_arrX.AddRange(arrX);
            m_arrY.AddRange(arrY);
        }

        /// <summary>Sets the Y of the first point at this X; a missing X changes nothing.</summary>
        public void Update(TX x, TY y)
        {
            int iIndex = m_arrX.IndexOf(x);
            if (iIndex != -1)
            {
                m_arrY[iIndex] = y;
            }
        }

        public void Update(int iIndex, TY y)
        {
            m_arrY[iIndex] = y;
        }

        public void Clear()
        {
            m_arrX.Clear();
            m_arrY.Clear();
        }
    }
}
