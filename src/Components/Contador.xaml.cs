/*
 * Keeps a count in a label. Two click handlers raise or lower it within 0 to 10, and each raises
 * Clicked with the resulting value, even when a limit blocked the change.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CaldaRio.App.Components
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contador : ContentView
    {

        public event EventHandler<int> Clicked;

        public int Qnt
        {
            // The label text is the only storage for the count, so every read parses it back.
            get => int.Parse(labelQnt.Text);
            set
            {
                labelQnt.Text = value.ToString();
            }
        }

        public Contador()
        {
            InitializeComponent();
        }

        private void ButtonMais_Clicked(object sender, EventArgs e)
        {
            if (this.Qnt < 10)
                this.Qnt++;
            this.Clicked?.Invoke(this, this.Qnt);
        }

        private void ButtonMenos_Clicked(object sender, EventArgs e)
        {
            if (this.Qnt > 0)
                this.Qnt--;
            this.Clicked?.Invoke(this, this.Qnt);
        }
    }
}
