/*
 * Stand-in for the phone's controls: the element tree that the XAML builds, a Button's Click and a
 * ListBox's items and selection. Nothing is laid out or drawn.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        private readonly List<UIElement> children = new List<UIElement>();

        public IList<UIElement> Children
        {
            get { return children; }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        internal void OnClick()
        {
            if (Click != null)
                Click(this, new RoutedEventArgs());
        }
    }

    public class ListBox : Control
    {
        private int selectedIndex = -1;

        public IEnumerable ItemsSource { get; set; }

        public string DisplayMemberPath { get; set; }

        /// <summary>
        /// SelectedItem can't be set from outside here, so only SelectedIndex selects; in
        /// Silverlight, setting SelectedItem also selects that item.
        /// </summary>
        public object SelectedItem { get; private set; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex)
                    return;
                var removed = SelectedItem == null ? new object[0] : new[] { SelectedItem };
                selectedIndex = value;
                SelectedItem = ItemsSource.Cast<object>().ElementAtOrDefault(value);
                if (SelectionChanged != null)
                    SelectionChanged(this, new SelectionChangedEventArgs(removed, SelectedItem == null ? new object[0] : new[] { SelectedItem }));
            }
        }

        public event SelectionChangedEventHandler SelectionChanged;
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }

        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
