// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries): series that really
// keep their points, with the members VolCurveManager calls. As in SciChart, a series may be
// written off the UI thread: every change, and the surface's every read, locks on SyncRoot.
using System.Collections;
using System.Collections.Generic;

namespace SciChart.Charting.Model.DataSeries
{
    public interface IDataSeries
    {
        string SeriesName { get; set; }

        /// <summary>The lock that every change and every read of the points takes.</summary>
        object SyncRoot { get; }

        int Count { get; }

        IList XValues { get; }

        IList YValues { get; }
    }

    public class XyDataSeries<TX, TY> : IDataSeries
    {
        private readonly List<TX> m_arrX = new List<TX>();
        private readonly List<TY> m_arrY = new List<TY>();

        /// <summary>Whether the x values were appended in order, so that an x is found by binary search.</summary>
        private bool m_bIsSortedX = true;

        public string SeriesName { get; set; }

        public object SyncRoot { get; } = new object();

        public int Count
        {
            get { lock (SyncRoot) return m_arrX.Count; }
        }

        public IList<TX> XValues => m_arrX;

        public IList<TY> YValues => m_arrY;

        IList IDataSeries.XValues => m_arrX;

        IList IDataSeries.YValues => m_arrY;

        public void Append(TX x, TY y)
        {
            lock (SyncRoot)
            {
                AppendX(x);
                m_arrY.Add(y);
            }
        }

        public void Append(IEnumerable<TX> arrX, IEnumerable<TY> arrY)
        {
            lock (SyncRoot)
            {
                foreach (TX x in arrX)
                {
                    AppendX(x);
                }
                m_arrY.AddRange(arrY);
            }
        }

        /// <summary>Sets the Y of the first point at this X; a missing X changes nothing.</summary>
        public void Update(TX x, TY y)
        {
            lock (SyncRoot)
            {
                int iIndex;
                if (m_bIsSortedX)
                {
                    iIndex = m_arrX.BinarySearch(x);
                    while (iIndex > 0 && Comparer<TX>.Default.Compare(m_arrX[iIndex - 1], x) == 0)
                    {
                        iIndex--;
                    }
                }
                else
                {
                    iIndex = m_arrX.IndexOf(x);
                }
                if (iIndex >= 0)
                {
                    m_arrY[iIndex] = y;
                }
            }
        }

        public void Update(int iIndex, TY y)
        {
            lock (SyncRoot)
            {
                m_arrY[iIndex] = y;
            }
        }

        public void Clear()
        {
            lock (SyncRoot)
            {
                m_arrX.Clear();
                m_arrY.Clear();
                m_bIsSortedX = true;
            }
        }

        private void AppendX(TX x)
        {
            if (m_arrX.Count > 0 && Comparer<TX>.Default.Compare(m_arrX[m_arrX.Count - 1], x) > 0)
            {
                m_bIsSortedX = false;
            }
            m_arrX.Add(x);
        }
    }
}
