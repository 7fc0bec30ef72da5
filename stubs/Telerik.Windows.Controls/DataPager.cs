// Stand-in for Telerik UI for WPF: RadDataPager, a pager for server-side paging (first/previous/next/last).
using System;
using System.Windows;
using System.Windows.Controls;

namespace Telerik.Windows.Controls
{
    public class PageIndexChangedEventArgs : EventArgs
    {
        public PageIndexChangedEventArgs(int oldPageIndex, int newPageIndex)
        {
            OldPageIndex = oldPageIndex;
            NewPageIndex = newPageIndex;
        }

        public int OldPageIndex { get; }
        public int NewPageIndex { get; }
    }

    /// <summary>Pages through ItemCount items PageSize at a time; PageIndex is 0-based and raises
    /// PageIndexChanged when it changes.</summary>
    public class RadDataPager : StackPanel
    {
        public static readonly DependencyProperty PageIndexProperty = DependencyProperty.Register(nameof(PageIndex), typeof(int),
            typeof(RadDataPager), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnPageIndexChanged));
        public static readonly DependencyProperty PageSizeProperty = DependencyProperty.Register(nameof(PageSize), typeof(int),
            typeof(RadDataPager), new PropertyMetadata(10, (d, e) => ((RadDataPager)d).ShowPage()));
        public static readonly DependencyProperty ItemCountProperty = DependencyProperty.Register(nameof(ItemCount), typeof(int),
            typeof(RadDataPager), new PropertyMetadata(0, (d, e) => ((RadDataPager)d).ShowPage()));

        private readonly TextBlock _page = new TextBlock { Margin = new Thickness(8, 0, 8, 0), VerticalAlignment = VerticalAlignment.Center };

        public RadDataPager()
        {
            // Only first, previous, next and last buttons and a page counter are built here; there
            // is no Source to page and no numbered page buttons as in Telerik's pager, so
            // PageCount comes only from the ItemCount and PageSize that the caller sets.
            Orientation = Orientation.Horizontal;
            Children.Add(PageButton("|<", () => 0));
            Children.Add(PageButton("<", () => PageIndex - 1));
            Children.Add(_page);
            Children.Add(PageButton(">", () => PageIndex + 1));
            Children.Add(PageButton(">|", () => PageCount - 1));
            ShowPage();
        }

        public event EventHandler<PageIndexChangedEventArgs> PageIndexChanged;

        public int PageIndex { get => (int)GetValue(PageIndexProperty); set => SetValue(PageIndexProperty, value); }
        public int PageSize { get => (int)GetValue(PageSizeProperty); set => SetValue(PageSizeProperty, value); }
        public int ItemCount { get => (int)GetValue(ItemCountProperty); set => SetValue(ItemCountProperty, value); }
        public int PageCount => PageSize <= 0 ? 1 : Math.Max(1, (ItemCount + PageSize - 1) / PageSize);

        private Button PageButton(string text, Func<int> target)
        {
            var button = new Button { Content = text, MinWidth = 28, Margin = new Thickness(2) };
            button.Click += (s, e) => PageIndex = Math.Max(0, Math.Min(PageCount - 1, target()));
            return button;
        }

        private void ShowPage() => _page.Text = $"{PageIndex + 1} / {PageCount}";

        private static void OnPageIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var pager = (RadDataPager)d;
            pager.ShowPage();
            pager.PageIndexChanged?.Invoke(pager, new PageIndexChangedEventArgs((int)e.OldValue, (int)e.NewValue));
        }
    }
}
