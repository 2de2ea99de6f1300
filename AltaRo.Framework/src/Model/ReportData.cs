/*
 * Wraps a report value, such as header text or a logo file, together with its alignment and a
 * default flag. A new wrapper is centred at the top unless other alignments are given. Copy builds
 * a new wrapper holding the same Data value, CopyFrom overwrites this instance in place, and Clone
 * returns Copy.
 */
using AltaRo.Common;
using System;
using System.Windows;

namespace AltaRo.Framework.Model
{
    public class ReportData<T> : ICloneable, ICopyable<ReportData<T>>
	{
        public T Data { get; set; }

        public bool IsDefault { get; set; }


        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }


        /// <summary>
        /// Data keeps the default value of T.
        /// </summary>
        public ReportData()
		{
			HorizontalAlignment = HorizontalAlignment.Center;
			VerticalAlignment = VerticalAlignment.Top;
		}

		public ReportData(T data) : this(data, HorizontalAlignment.Center, VerticalAlignment.Top)
		{
		}

		public ReportData(T data, HorizontalAlignment hAlignment, VerticalAlignment vAlignment)
		{
			Data = data;
			HorizontalAlignment = hAlignment;
			VerticalAlignment = vAlignment;
		}

		public ReportData<T> Copy()
		{
			return new ReportData<T>(Data, HorizontalAlignment, VerticalAlignment)
            {
                IsDefault = IsDefault
            };
		}

		public void CopyFrom(ReportData<T> obj)
		{
			Data = obj.Data;
			HorizontalAlignment = obj.HorizontalAlignment;
			VerticalAlignment = obj.VerticalAlignment;
			IsDefault = obj.IsDefault;
		}

		public object Clone()
		{
			return Copy();
		}

		public override string ToString()
		{
			// A null Data prints as an empty string, so empty report cells need no null check.
			if (Data == null)
			{
				return string.Empty;
			}
			return Data.ToString();
		}
	}
}
