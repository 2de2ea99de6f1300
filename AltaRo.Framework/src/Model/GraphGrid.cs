/*
 * Line settings for one set of axis grid lines: visibility, spacing, width and colour. Each
 * property raises its own change notification, which GraphAxis forwards as "MajorGrid" or
 * "MinorGrid".
 */
using AltaRo.Common;
using DevExpress.Mvvm;
using StandardUnits;
using System;
using System.Windows;
using System.Windows.Media;
using System.Xml.Serialization;

namespace AltaRo.Framework.Model
{
    [Serializable]
    public class GraphGrid : ExtendedViewModelBase    
    {

        public GraphGrid()
        {
            SetDefault();

        }

        /// <summary>
        /// Interval NaN marks an unset spacing, and the colour is grey at alpha 68 of 255.
        /// Notifications are raised here because GraphAxis also calls this on grids that already
        /// exist.
        /// </summary>
        internal void SetDefault()
        {
            _isVisible = true;
            _interval = double.NaN;
            _lineWidth = 1;
            _lineColor = Color.FromArgb(68, 119, 119, 119);
            RaisePropertiesChanged("IsVisible", "Interval", "LineWidth", "LineColor");
        }


        double _lineWidth;


        bool _isVisible;

        double _interval;

        /// <summary>
        /// [NonSerialized] affects only runtime binary serialization; the colour stays reachable
        /// through LineColor.
        /// </summary>
        [NonSerialized]
        Color _lineColor;

        public double LineWidth
        {
            get { return _lineWidth; }
            set
            {
                _lineWidth = value;
                RaisePropertiesChanged("LineWidth");
            }
        }


        public Color LineColor
        {
            get { return _lineColor; }
            set
            {
                _lineColor = value;
                RaisePropertiesChanged("LineColor");
            }
        }


        public double Interval
        {
            get { return _interval; }
            set
            {
                _interval = value;
                RaisePropertiesChanged("Interval");
            }
        }

        public bool IsVisible 
        { 
            get { return _isVisible; }
            set 
            {
                _isVisible = value;
                RaisePropertiesChanged("IsVisible");
            } 
        }

        /// <summary>
        /// Calls each setter only when the value differs, so unchanged values raise no
        /// notifications. NaN never compares equal to itself, so a NaN interval is assigned again
        /// on every copy.
        /// </summary>
        internal void CopyFrom(GraphGrid graphGrid)
        {
            if (_isVisible != graphGrid._isVisible)
            {
                IsVisible = graphGrid._isVisible;
            }
            if (_interval != graphGrid._interval)
            {
                Interval = graphGrid._interval;
            }
            if (_lineWidth != graphGrid._lineWidth)
            {
                LineWidth = graphGrid._lineWidth;
            }
            if (_lineColor != graphGrid._lineColor)
            {
                LineColor = graphGrid._lineColor;
            }
        }
    }
}
