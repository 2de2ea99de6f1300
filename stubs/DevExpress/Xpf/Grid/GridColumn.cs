// Stand-in for DevExpress.Xpf.Grid's columns and bands (DevExpress WPF grid): BaseColumn,
// GridColumn and GridControlBand keep what they are given (header, visibility, binding, settings),
// and a band's column collection tells each column its band. Nothing is drawn.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Data;
using DevExpress.Utils;
using DevExpress.Xpf.Editors.Settings;

namespace DevExpress.Xpf.Grid
{
    public abstract class BaseColumn : FrameworkContentElement
    {
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(nameof(Header), typeof(object), typeof(BaseColumn), new PropertyMetadata(null));

        public static readonly DependencyProperty VisibleProperty =
            DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(BaseColumn), new PropertyMetadata(true));

        public object Header
        {
            get => GetValue(HeaderProperty);
            set => SetValue(HeaderProperty, value);
        }

        public bool Visible
        {
            get => (bool)GetValue(VisibleProperty);
            set => SetValue(VisibleProperty, value);
        }
    }

    public class GridColumn : BaseColumn
    {
        /// <summary>
        /// These are plain properties in this stub, so a XAML binding cannot target them, unlike
        /// DevExpress, where FieldName, ReadOnly, EditSettings and CellTemplate are dependency
        /// properties.
        /// </summary>
        public string FieldName { get; set; }
        public BindingBase Binding { get; set; }
        public bool FixedWidth { get; set; }
        public bool ReadOnly { get; set; }
        public double MinWidth { get; set; }
        public BaseEditSettings EditSettings { get; set; }
        public DataTemplate CellTemplate { get; set; }
        public DataTemplate HeaderCustomizationAreaTemplate { get; set; }
        public DefaultBoolean AllowSorting { get; set; } = DefaultBoolean.Default;
        public DefaultBoolean AllowColumnFiltering { get; set; } = DefaultBoolean.Default;
        public GridControlBand ParentBand { get; internal set; }
    }

    public class GridControlBand : BaseColumn
    {
        public GridControlBand()
        {
            Columns = new BandColumnCollection(this);
        }

        public ObservableCollection<GridColumn> Columns { get; }
        public bool OverlayHeaderByChildren { get; set; }

        private sealed class BandColumnCollection : ObservableCollection<GridColumn>
        {
            private readonly GridControlBand _band;

            public BandColumnCollection(GridControlBand band)
            {
                _band = band;
            }

            protected override void InsertItem(int index, GridColumn item)
            {
                item.ParentBand = _band;
                base.InsertItem(index, item);
            }

            protected override void RemoveItem(int index)
            {
                this[index].ParentBand = null;
                base.RemoveItem(index);
            }

            protected override void ClearItems()
            {
                foreach (var column in this)
                    column.ParentBand = null;
                base.ClearItems();
            }
        }
    }
}
