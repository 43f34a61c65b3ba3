// Stand-in for Silverlight's System.Windows.Controls: the controls that the project's XAML and code use.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls;

public class Control : FrameworkElement
{
    ControlTemplate template;

    public ControlTemplate Template { get => template; set => VisualChild = Xaml.Build((template = value)?.Root, this); }
    public Brush Background { get; set; }
    public Brush BorderBrush { get; set; }
    public Thickness BorderThickness { get; set; }
    public Thickness Padding { get; set; }

    // A template places the padding itself.
    internal override Thickness Inset => template == null ? Padding : default;
}

public class ControlTemplate : FrameworkTemplate
{
    public Type TargetType { get; set; }
}

// Shows ContentTemplate.LoadContent() with DataContext = Content, else Content itself if it is an element.
public class ContentControl : Control
{
    object content;
    DataTemplate contentTemplate;

    public object Content { get => content; set { content = value; ShowContent(); } }
    public DataTemplate ContentTemplate { get => contentTemplate; set { contentTemplate = value; ShowContent(); } }

    void ShowContent()
    {
        VisualChild = (FrameworkElement)contentTemplate?.LoadContent() ?? content as FrameworkElement;
        if (contentTemplate != null) VisualChild.DataContext = content;
    }
}

public class UserControl : Control
{
    public UIElement Content { get => VisualChild; set => VisualChild = (FrameworkElement)value; }
}

public class ScrollViewer : ContentControl
{
}

// Its containers go to ItemsHost, which the ItemsPresenter of its template shows.
public class ItemsControl : Control
{
    internal readonly StackPanel ItemsHost = new();
    IEnumerable itemsSource;

    public ItemsControl() => ItemsHost.ItemsOwner = this;

    public DataTemplate ItemTemplate { get; set; }
    public Style ItemContainerStyle { get; set; }

    public IEnumerable ItemsSource
    {
        get => itemsSource;
        set
        {
            if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= OnItemsChanged;
            if ((itemsSource = value) is INotifyCollectionChanged items) items.CollectionChanged += OnItemsChanged;
            OnItemsChanged(value, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }
    }

    public static ItemsControl ItemsControlFromItemContainer(DependencyObject container) =>
        ((container as FrameworkElement)?.Parent as Panel)?.ItemsOwner;

    // Add and Remove change one container and keep the others; anything else makes all anew.
    void OnItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        var containers = ItemsHost.Children;
        if (e.Action == NotifyCollectionChangedAction.Add) containers.Insert(e.NewStartingIndex, CreateContainer(e.NewItems[0]));
        else if (e.Action == NotifyCollectionChangedAction.Remove) containers.RemoveAt(e.OldStartingIndex);
        else
        {
            containers.Clear();
            foreach (var item in itemsSource ?? new object[0]) containers.Add(CreateContainer(item));
        }
    }

    ContentControl CreateContainer(object item)
    {
        var container = this is ListBox ? new ListBoxItem() : new ContentControl();
        container.DataContext = item;
        container.Content = item;
        container.ContentTemplate = ItemTemplate;
        container.Style = ItemContainerStyle;
        return container;
    }
}

public class ListBox : ItemsControl
{
    int selectedIndex = -1;

    /// <summary>
    /// Only this setter changes the selection. A click on an item does not select it, and no
    /// SelectionChanged event exists here. Silverlight's ListBox selects the clicked item and
    /// raises that event.
    /// </summary>
    public int SelectedIndex
    {
        get => selectedIndex;
        set
        {
            selectedIndex = value;
            for (var i = 0; i < ItemsHost.Children.Count; i++) ((ListBoxItem)ItemsHost.Children[i]).IsSelected = i == value;
        }
    }
}

public class ListBoxItem : ContentControl
{
    internal bool IsSelected;
}

public class ItemsPresenter : FrameworkElement
{
}

public class Panel : FrameworkElement
{
    internal ItemsControl ItemsOwner;

    public Panel() => Children = new UIElementCollection(this);

    public UIElementCollection Children { get; }
    public Brush Background { get; set; }

    internal override IEnumerable<FrameworkElement> VisualChildren => Children.Cast<FrameworkElement>();
}

public class UIElementCollection : Collection<UIElement>
{
    readonly FrameworkElement owner;

    internal UIElementCollection(FrameworkElement owner) => this.owner = owner;

    protected override void InsertItem(int index, UIElement item) => base.InsertItem(index, owner.Adopt((FrameworkElement)item));
}

// Takes the sum of its children's heights and no more.
public class StackPanel : Panel
{
    internal override bool Fills => false;

    internal override double Natural() => VisualChildren.Sum(c => c.Measure());

    internal override void ArrangeChildren(double x, double y, double width, double height)
    {
        foreach (var child in VisualChildren)
        {
            var childHeight = child.Measure();
            child.Arrange(x, y, width, childHeight);
            y += childHeight;
        }
    }
}

// Auto rows take their tallest child, star rows share the rest; star columns share the width equally.
public class Grid : Panel
{
    public static readonly DependencyProperty RowProperty = DependencyProperty.RegisterAttached("Row", typeof(int), typeof(Grid), new PropertyMetadata(0, null));
    public static readonly DependencyProperty ColumnProperty = DependencyProperty.RegisterAttached("Column", typeof(int), typeof(Grid), new PropertyMetadata(0, null));
    public static readonly DependencyProperty ColumnSpanProperty = DependencyProperty.RegisterAttached("ColumnSpan", typeof(int), typeof(Grid), new PropertyMetadata(1, null));

    public List<RowDefinition> RowDefinitions { get; } = new();
    public List<ColumnDefinition> ColumnDefinitions { get; } = new();

    internal override void ArrangeChildren(double x, double y, double width, double height)
    {
        // Rows here are only Auto or star, and every star row gets the same share of what the Auto
        // rows leave. Silverlight's Grid also takes pixel heights and weighted stars such as 2*.
        var autoHeights = RowDefinitions.DefaultIfEmpty(new RowDefinition()).Select((row, i) => row.Height.IsAuto
            ? VisualChildren.Where(c => (int)c.GetValue(RowProperty) == i).Max(c => (double?)c.Measure()) ?? 0 : (double?)null).ToList();
        var starHeight = (height - autoHeights.Sum(h => h ?? 0)) / autoHeights.Count(h => h == null);
        var heights = autoHeights.Select(h => h ?? starHeight).ToList();
        // Column widths are never read, so each column gets an equal slice of the width.
        // Silverlight's Grid sizes columns by their Width.
        var columnWidth = width / Math.Max(1, ColumnDefinitions.Count);
        foreach (var child in VisualChildren)
        {
            var row = (int)child.GetValue(RowProperty);
            child.Arrange(x + (int)child.GetValue(ColumnProperty) * columnWidth, y + heights.Take(row).Sum(),
                columnWidth * (int)child.GetValue(ColumnSpanProperty), heights[row]);
        }
    }
}

public class RowDefinition : DependencyObject
{
    public GridLength Height { get; set; }
}

public class ColumnDefinition : DependencyObject
{
    public GridLength Width { get; set; }
}

public class TextBlock : FrameworkElement
{
    public string Text { get; set; }

    internal override bool Fills => false;

    /// <summary>
    /// Every TextBlock is 16 high whatever its text, where Silverlight measures the text with its
    /// font.
    /// </summary>
    internal override double Natural() => 16;
}

public class Border : FrameworkElement
{
    public UIElement Child { get => VisualChild; set => VisualChild = (FrameworkElement)value; }
    public Brush Background { get; set; }
    public Brush BorderBrush { get; set; }
    public Thickness BorderThickness { get; set; }

    internal override Thickness Inset => BorderThickness;
}
