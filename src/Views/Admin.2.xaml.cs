using System;
using CaldaRio.App.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JarvisViews = Jarvis.Components.Xamarin.Forms.Views;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Admin : ContentPage
	{
		private JarvisViews.CheckBox checkAmbulante;
		private Entry textSenha;
		private Entry textLetra;
		private Picker pickerTipoFicha;
		private Label textSuprimento;
		private Label textSangria;

		public Admin ()
		{
			// This builds every control assigned to the fields. It must run before the reads
			// below, which would otherwise hit null fields.
			InitializeComponent ();

            BindingContext = new AdminViewModel();

            var ambulate = Data.Constants.Settings.Constants.ConstAmbulate;
            // The setting is a nullable int. Only an exact 1 ticks the box; null, 0 or any other
            // number leaves it unticked.
            checkAmbulante.Checked = ambulate.HasValue && ambulate.Value == 1;

            var letter = Data.Constants.Settings.Constants.ConstCurrentLetter;
            // A whitespace-only letter is shown as empty, so the "A" placeholder appears instead
            // of blanks.
            textLetra.Text = string.IsNullOrWhiteSpace(letter) ? "" : letter;

            var ticketType = Data.Constants.Settings.Constants.ConstDefaultTicket;
            // A blank setting selects index 3. Any other value must parse as an integer, or
            // Convert.ToInt32 throws a FormatException and the page fails to open.
            pickerTipoFicha.SelectedIndex = string.IsNullOrWhiteSpace(ticketType) ? 3 : Convert.ToInt32(ticketType);

            // The returned entity is used without a null check, so a missing record throws here.
            // The label shows the stored text exactly as saved, with no number formatting.
            var globalEntity = CaldaRio.Data.Services.GlobalService.FindGlobalDataBySelectorType(GlobalDataEnum.SangriaValue);
            textSangria.Text = globalEntity.Selector_Value;

            // The same variable is reused for a second, separate lookup; the withdrawal entity is
            // no longer needed after line 39.
            globalEntity = CaldaRio.Data.Services.GlobalService.FindGlobalDataBySelectorType(GlobalDataEnum.SuprimentoValue);
            textSuprimento.Text = globalEntity.Selector_Value;
		}

		private void InitializeComponent ()
		{
			Title = "Admin";

			var content = new StackLayout();

			var buttonEnviar = CreatePrimaryButton("ENVIAR DADOS");
			buttonEnviar.Margin = new Thickness(8);
			buttonEnviar.Clicked += Enviar_Clicked;
			content.Children.Add(buttonEnviar);

			var buttonFechamento = CreatePrimaryButton("FECHAMENTO DE CAIXA");
			buttonFechamento.Margin = new Thickness(8);
			buttonFechamento.Clicked += Fechamento_Clicked;
			content.Children.Add(buttonFechamento);

			var buttonRelatorio = CreatePrimaryButton("RELATÓRIO GERAL");
			buttonRelatorio.Margin = new Thickness(8);
			buttonRelatorio.Clicked += RelatorioGeral_Clicked;
			content.Children.Add(buttonRelatorio);

			// Printing settings
			var printingLayout = new StackLayout { Spacing = 16 };
			printingLayout.Children.Add(CreateSectionTitle("Impressão"));

			var printingGrid = new Grid { RowSpacing = 8 };
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			// The two fixed 60-unit columns hold the ticket number and the letter on row 1. The
			// star column gives the label the rest of the width.
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

			checkAmbulante = new JarvisViews.CheckBox();
			checkAmbulante.SetValue(JarvisViews.CheckBox.TextProperty, "Ativar modo ambulante");
			Grid.SetRow(checkAmbulante, 0);
			// Spanning all three columns lets the checkbox text use the full row 0 above the
			// number and letter inputs.
			Grid.SetColumnSpan(checkAmbulante, 3);
			printingGrid.Children.Add(checkAmbulante);

			var labelSenha = new Label
			{
				Text = "Senha de produção",
				VerticalTextAlignment = TextAlignment.Center
			};
			Grid.SetColumn(labelSenha, 0);
			Grid.SetRow(labelSenha, 1);
			printingGrid.Children.Add(labelSenha);

			textSenha = new Entry
			{
				HorizontalTextAlignment = TextAlignment.End,
				Placeholder = "0000",
				Keyboard = Keyboard.Numeric
			};
			Grid.SetColumn(textSenha, 1);
			Grid.SetRow(textSenha, 1);
			printingGrid.Children.Add(textSenha);

			textLetra = new Entry
			{
				HorizontalTextAlignment = TextAlignment.End,
				Placeholder = "A",
				Keyboard = Keyboard.Text
			};
			Grid.SetColumn(textLetra, 2);
			Grid.SetRow(textLetra, 1);
			printingGrid.Children.Add(textLetra);

			printingLayout.Children.Add(printingGrid);

			pickerTipoFicha = new Picker
			{
				Title = "Ficha",
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Picker)),
				TextColor = Color.Gray
			};
			printingLayout.Children.Add(pickerTipoFicha);

			var buttonSalvar = CreatePrimaryButton("Salvar");
			buttonSalvar.Clicked += ButtonSalvar_Clicked;
			printingLayout.Children.Add(buttonSalvar);

			var printingFrame = CreateCard();
			printingFrame.Content = printingLayout;
			content.Children.Add(printingFrame);

			// Cash control
			var cashLayout = new StackLayout { Spacing = 16 };
			cashLayout.Children.Add(CreateSectionTitle("Controle de caixa"));

			var cashGrid = new Grid { RowSpacing = 16 };

			var buttonSuprimento = CreatePrimaryButton("Suprimento (+)");
			buttonSuprimento.Clicked += ButtonSuprimento_Clicked;
			Grid.SetColumn(buttonSuprimento, 0);
			Grid.SetRow(buttonSuprimento, 0);
			cashGrid.Children.Add(buttonSuprimento);

			textSuprimento = CreateAmountLabel(Color.ForestGreen);
			Grid.SetColumn(textSuprimento, 1);
			Grid.SetRow(textSuprimento, 0);
			cashGrid.Children.Add(textSuprimento);

			var buttonSangria = CreatePrimaryButton("Sangria (-)");
			buttonSangria.Clicked += ButtonSangria_Clicked;
			Grid.SetColumn(buttonSangria, 0);
			Grid.SetRow(buttonSangria, 1);
			cashGrid.Children.Add(buttonSangria);

			textSangria = CreateAmountLabel(Color.Red);
			Grid.SetColumn(textSangria, 1);
			Grid.SetRow(textSangria, 1);
			cashGrid.Children.Add(textSangria);

			cashLayout.Children.Add(cashGrid);

			var cashFrame = CreateCard();
			cashFrame.Content = cashLayout;
			content.Children.Add(cashFrame);

			// The ScrollView keeps the lower cash card reachable when the three buttons and two
			// cards are taller than the screen.
			Content = new ScrollView { Content = content };
		}

		private static Color PrimaryColor
		{
			// The resource is read on every call. A missing "ColorPrimary" key or a value that is
			// not a Color throws. This needs Application.Current to be set before any button or
			// title is built.
			get { return (Color)Application.Current.Resources["ColorPrimary"]; }
		}

		private static Button CreatePrimaryButton (string text)
		{
			return new Button
			{
				Text = text,
				BackgroundColor = PrimaryColor,
				TextColor = Color.White
			};
		}

		private static Label CreateSectionTitle (string text)
		{
			return new Label
			{
				Text = text,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = PrimaryColor
			};
		}

		private static Label CreateAmountLabel (Color textColor)
		{
			return new Label
			{
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
				TextColor = textColor
			};
		}

		private static Frame CreateCard ()
		{
			return new Frame
			{
				Padding = new Thickness(16),
				Margin = new Thickness(8),
				BackgroundColor = Color.White,
				HasShadow = true,
				BorderColor = Color.LightGray,
				CornerRadius = 3f
			};
		}
	}
}
