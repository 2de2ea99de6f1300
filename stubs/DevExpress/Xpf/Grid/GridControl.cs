// Stand-in for DevExpress.Xpf.Grid.GridControl and its table view (DevExpress WPF grid): a control
// that keeps its items source, bands, sorting, selection and format conditions, and keeps the
// layout it is given (RestoreLayoutFromStream) to give it back (SaveLayoutToStream). It draws no
// rows, so it has no group rows either.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace DevExpress.Xpf.Grid
{
    public delegate void GridSelectionChangedEventHandler(object sender, GridSelectionChangedEventArgs e);

    public class GridSelectionChangedEventArgs : EventArgs
    {
    }

    public enum NewItemRowPosition
    {
        None,
        Top
    }

    public class FormatCondition
    {
        public string FieldName { get; set; }
        public string Expression { get; set; }
        public string PredefinedFormatName { get; set; }
    }

    public class GridSortInfo
    {
        public GridSortInfo(string fieldName, ListSortDirection sortOrder)
        {
            FieldName = fieldName;
            SortOrder = sortOrder;
        }

        public string FieldName { get; }
        public ListSortDirection SortOrder { get; }
    }

    public abstract class DataViewBase : Control
    {
    }

    public class TableView : DataViewBase
    {
        public NewItemRowPosition NewItemRowPosition { get; set; }
        public ObservableCollection<FormatCondition> FormatConditions { get; } = new ObservableCollection<FormatCondition>();
    }

    public class GridControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(object), typeof(GridControl), new PropertyMetadata(null));

        private byte[] _layout = Encoding.UTF8.GetBytes("<GridLayout />");

        public object ItemsSource
        {
            get => GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataViewBase View { get; set; }
        public ObservableCollection<GridControlBand> Bands { get; } = new ObservableCollection<GridControlBand>();
        public IReadOnlyCollection<GridColumn> Columns => Bands.SelectMany(p => p.Columns).ToList();
        public IList SelectedItems { get; } = new ObservableCollection<object>();
        public ObservableCollection<GridSortInfo> SortInfo { get; } = new ObservableCollection<GridSortInfo>();

        public event GridSelectionChangedEventHandler SelectionChanged;

        /// <summary>The stand-in draws no rows, so there is no refresh to hold back.</summary>
        public void BeginDataUpdate()
        {
        }

        public void EndDataUpdate()
        {
        }

        public bool IsGroupRowHandle(int rowHandle) => false;

        public void SaveLayoutToStream(Stream stream)
        {
            stream.Write(_layout, 0, _layout.Length);
        }

        public void RestoreLayoutFromStream(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                _layout = copy.ToArray();
            }
        }
    }
}
