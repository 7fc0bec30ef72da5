// Stand-in for Telerik UI for WPF: RadGridView as a WPF DataGrid with a search panel whose text filters the rows.
using System;
using System.Collections;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Telerik.Windows.Controls.GridView;

namespace Telerik.Windows.Controls
{
    /// <summary>A DataGrid that can show a search box above the rows (see Themes/Generic.xaml); a row stays
    /// visible while the text of one of its bound columns contains the search text.</summary>
    public class RadGridView : DataGrid
    {
        public static readonly DependencyProperty ShowSearchPanelProperty = DependencyProperty.Register(nameof(ShowSearchPanel),
            typeof(bool), typeof(RadGridView), new PropertyMetadata(false));

        static RadGridView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RadGridView), new FrameworkPropertyMetadata(typeof(RadGridView)));
        }

        public bool ShowSearchPanel
        {
            get => (bool)GetValue(ShowSearchPanelProperty);
            set => SetValue(ShowSearchPanelProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (GetTemplateChild("PART_SearchPanel") is GridViewSearchPanel panel)
            {
                panel.SearchBox.TextChanged += (s, e) => Search(panel.SearchBox.Text);
            }
        }

        private void Search(string text)
        {
            Items.Filter = string.IsNullOrEmpty(text) ? null : (Predicate<object>)(item => Matches(item, text));
        }

        private bool Matches(object item, string text)
        {
            foreach (var column in Columns)
            {
                var path = ((column as DataGridBoundColumn)?.Binding as Binding)?.Path?.Path;
                var value = path == null ? null : ValueAt(item, path);
                if (value != null && value.ToString().IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0) return true;
            }
            return false;
        }

        private static object ValueAt(object item, string path)
        {
            foreach (var name in path.Split('.'))
            {
                if (item == null) return null;
                item = item.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)?.GetValue(item);
            }
            return item;
        }
    }
}

namespace Telerik.Windows.Controls.GridView
{
    /// <summary>The search panel of <see cref="RadGridView"/>: a text box named PART_SearchAsYouTypeTextBox.</summary>
    public class GridViewSearchPanel : Border
    {
        public GridViewSearchPanel()
        {
            SearchBox = new TextBox { Name = "PART_SearchAsYouTypeTextBox", Margin = new Thickness(2) };
            Child = SearchBox;
        }

        internal TextBox SearchBox { get; }
    }
}
