// Stand-in for DLToolkit.Forms.Controls.FlowListView: a ListView with one item a row (FlowColumnCount is kept but not laid out).
using System;
using System.Collections;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public class FlowListView : ListView
    {
        DataTemplate flowColumnTemplate;

        public FlowListView()
        {
            ItemTapped += (sender, e) => FlowItemTapped?.Invoke(this, e);
        }

        public static void Init()
        {
        }

        /// <summary>Raised for each ItemTapped, with the tapped item.</summary>
        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public IEnumerable FlowItemsSource
        {
            get => ItemsSource;
            set => ItemsSource = value;
        }

        /// <summary>Each row is a ViewCell showing this template's content.</summary>
        public DataTemplate FlowColumnTemplate
        {
            get => flowColumnTemplate;
            set
            {
                flowColumnTemplate = value;
                ItemTemplate = new DataTemplate(() => new ViewCell { View = (View)value.CreateContent() });
            }
        }

        public int FlowColumnCount { get; set; }
    }
}
