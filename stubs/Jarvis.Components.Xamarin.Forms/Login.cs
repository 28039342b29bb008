// Stand-in for Jarvis.Components.Xamarin.Forms.Modals.Login: a title, "usuário" and "senha" entries and an "ENTRAR" button.
using Jarvis.Components.Xamarin.Forms.Utils;
using System;
using Xamarin.Forms;

namespace Jarvis.Components.Xamarin.Forms.Modals
{
    public class Login : ContentView
    {
        readonly Label title = new Label { HorizontalTextAlignment = TextAlignment.Center, FontAttributes = FontAttributes.Bold };
        readonly Entry username = new Entry { Placeholder = "usuário" };
        readonly Entry password = new Entry { Placeholder = "senha" };
        readonly Button button = new Button { Text = "ENTRAR" };

        public Login()
        {
            button.Clicked += (sender, e) => ButtonClicked?.Invoke(this, e);
            Content = new StackLayout { Padding = 16, Children = { title, username, password, button } };
        }

        public event EventHandler ButtonClicked;

        public string UsernameText => username.Text ?? "";

        public string PasswordText => password.Text ?? "";

        /// <summary>This form has no recover-password link; the value is only kept.</summary>
        public bool RecoverPasswordIsVisible { get; set; }

        /// <summary>This form has no create-account link; the value is only kept.</summary>
        public bool CreateAccountIsVisible { get; set; }

        public bool PasswordIsPassword
        {
            get => password.IsPassword;
            set => password.IsPassword = value;
        }

        public EntryKeyboardType PasswordKeyboardType
        {
            get => password.Keyboard == Keyboard.Default ? EntryKeyboardType.Default : EntryKeyboardType.Numeric;
            set => password.Keyboard = value.ToKeyboard();
        }

        public Color ButtonColor
        {
            get => button.BackgroundColor;
            set => button.BackgroundColor = value;
        }

        public Color ButtonTextColor
        {
            get => button.TextColor;
            set => button.TextColor = value;
        }

        public string TitleText
        {
            get => title.Text;
            set => title.Text = value;
        }

        public Color TitleColor
        {
            get => title.TextColor;
            set => title.TextColor = value;
        }
    }
}
