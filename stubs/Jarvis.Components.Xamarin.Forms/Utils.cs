// Stand-in for Jarvis.Components.Xamarin.Forms.Utils: converter, keyboard names and the multi-select ListView pieces.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;

namespace Jarvis.Components.Xamarin.Forms.Utils
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => !(value is bool b && b);
    }

    public enum EntryKeyboardType
    {
        Default,
        Numeric
    }

    static class EntryKeyboardTypeExtensions
    {
        public static Keyboard ToKeyboard(this EntryKeyboardType type) => type == EntryKeyboardType.Default ? Keyboard.Default : Keyboard.Numeric;
    }

    /// <summary>On a ListView whose items are SelectableItems, a tapped row's IsSelected toggles.</summary>
    public static class MultiSelectListView
    {
        public static readonly BindableProperty IsMultiSelectProperty = BindableProperty.CreateAttached("IsMultiSelect", typeof(bool),
            typeof(MultiSelectListView), false, propertyChanged: OnIsMultiSelectChanged);

        public static bool GetIsMultiSelect(BindableObject view) => (bool)view.GetValue(IsMultiSelectProperty);

        public static void SetIsMultiSelect(BindableObject view, bool value) => view.SetValue(IsMultiSelectProperty, value);

        static void OnIsMultiSelectChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var list = (ListView)bindable;
            list.ItemSelected -= Selected;
            list.ItemTapped -= Tapped;
            if ((bool)newValue)
            {
                list.ItemSelected += Selected;
                list.ItemTapped += Tapped;
            }
        }

        // A tap sets SelectedItem, raising ItemSelected, before ItemTapped, so every ItemTapped handler sees the toggle.
        static void Selected(object sender, SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is SelectableItem item)
                item.IsSelected = !item.IsSelected;
        }

        // Clearing the selection lets the next tap on the same row raise ItemSelected again.
        static void Tapped(object sender, ItemTappedEventArgs e) => ((ListView)sender).SelectedItem = null;
    }

    /// <summary>Shows DataView, bound to the item's Data, with a "✓" Label visible while the item is selected.</summary>
    public class SelectableViewCell : ViewCell
    {
        public static readonly BindableProperty DataViewProperty = BindableProperty.Create(nameof(DataView), typeof(View), typeof(SelectableViewCell),
            propertyChanged: (bindable, oldValue, newValue) => ((SelectableViewCell)bindable).Show((View)newValue));

        public View DataView
        {
            get => (View)GetValue(DataViewProperty);
            set => SetValue(DataViewProperty, value);
        }

        void Show(View dataView)
        {
            dataView.SetBinding(BindingContextProperty, "Data");
            var check = new Label { Text = "✓", VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(16, 0) };
            check.SetBinding(VisualElement.IsVisibleProperty, nameof(SelectableItem.IsSelected));
            var grid = new Grid { ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition { Width = GridLength.Auto } } };
            grid.Children.Add(dataView, 0, 0);
            grid.Children.Add(check, 1, 0);
            View = grid;
        }
    }

    public class SelectableItem : INotifyPropertyChanged
    {
        bool isSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value)
                    return;
                isSelected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }

    public class SelectableItem<T> : SelectableItem
    {
        public SelectableItem(T data)
        {
            Data = data;
        }

        public T Data { get; }
    }

    public class SelectableObservableCollection<T> : ObservableCollection<SelectableItem<T>>
    {
        public SelectableObservableCollection(IEnumerable<T> items) : base(items.Select(x => new SelectableItem<T>(x)))
        {
        }

        public IEnumerable<T> SelectedItems => this.Where(x => x.IsSelected).Select(x => x.Data);

        /// <summary>Removes the row holding item.</summary>
        public bool Remove(T item) => base.Remove(this.FirstOrDefault(x => Equals(x.Data, item)));
    }
}
