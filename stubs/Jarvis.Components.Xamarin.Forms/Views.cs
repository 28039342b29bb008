// Stand-in for Jarvis.Components.Xamarin.Forms.Views: CheckBox (a Switch and a Label) and LinkLabel. A tap on either Label is its TapGestureRecognizer's Command.
using System;
using Xamarin.Forms;

namespace Jarvis.Components.Xamarin.Forms.Views
{
    /// <summary>Checked follows the Switch; tapping the Label toggles it too.</summary>
    public class CheckBox : ContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(CheckBox),
            propertyChanged: (bindable, oldValue, newValue) => ((CheckBox)bindable).label.Text = (string)newValue);

        readonly Switch toggle = new Switch();
        readonly Label label = new Label { VerticalTextAlignment = TextAlignment.Center };

        public CheckBox()
        {
            toggle.Toggled += (sender, e) => CheckedChanged?.Invoke(this, e.Value);
            label.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Checked = !Checked) });
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { toggle, label } };
        }

        /// <summary>Raised with the new value whenever Checked changes.</summary>
        public event EventHandler<bool> CheckedChanged;

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public bool Checked
        {
            get => toggle.IsToggled;
            set => toggle.IsToggled = value;
        }
    }

    /// <summary>A tap raises Clicked.</summary>
    public class LinkLabel : Label
    {
        public LinkLabel()
        {
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => Clicked?.Invoke(this, EventArgs.Empty)) });
        }

        public event EventHandler Clicked;

        /// <summary>The text colour.</summary>
        public Color DefaultColor
        {
            get => TextColor;
            set => TextColor = value;
        }

        /// <summary>Only kept: there is no pressed state to colour here.</summary>
        public Color ClickedColor { get; set; }
    }
}
