/*
 * Builds the Admin page's interface in code: a scrolling vertical stack with four action buttons
 * followed by two white cards, one for printing settings and one for cash control. The six fields
 * keep the controls that the rest of the partial class reads or updates, and they stay null until
 * InitializeComponent has run. Static helper methods give every button, section title, amount
 * label and card a shared look. The primary buttons and section titles take their colour from the
 * application resource "ColorPrimary".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using JarvisViews = Jarvis.Components.Xamarin.Forms.Views;

namespace CaldaRio.App.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Admin : ContentPage
	{
		/// <summary>
		/// Each of these is assigned only in InitializeComponent. Any handler that reads one before
		/// that method runs gets null.
		/// </summary>
		private JarvisViews.CheckBox checkAmbulante;
		private Entry textSenha;
		private Entry textLetra;
		private Picker pickerTipoFicha;
		private Label textSuprimento;
		private Label textSangria;

		/// <summary>
		/// The order of the Children.Add calls is the on-screen order, from top to bottom: four
		/// buttons, then the printing card, then the cash card.
		/// </summary>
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

			var buttonRelatorioLocal = CreatePrimaryButton("RELATÓRIO LOCAL");
			buttonRelatorioLocal.Margin = new Thickness(8);
			// The lambda reads gerente when the button is clicked, not when the page is built.
			// Each click pushes a new RelatorioLocal page.
			buttonRelatorioLocal.Clicked += async (sender, e) => await Navigation.PushAsync(new RelatorioLocal(gerente));
			content.Children.Add(buttonRelatorioLocal);

			// Printing settings
			var printingLayout = new StackLayout { Spacing = 16 };
			printingLayout.Children.Add(CreateSectionTitle("Impressão"));

			var printingGrid = new Grid { RowSpacing = 8 };
			// One star column takes the leftover width for the label. The two 60-unit columns hold
			// the senha and letra entries side by side.
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
			printingGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

			checkAmbulante = new JarvisViews.CheckBox();
			checkAmbulante.SetValue(JarvisViews.CheckBox.TextProperty, "Ativar modo ambulante");
			Grid.SetRow(checkAmbulante, 0);
			// The checkbox fills row 0 across all three columns. Row 1 holds the label and the two
			// entries.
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

			// No items are added here. The Title is shown until something fills the picker and a
			// choice is made.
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

			// This grid defines no columns, so the columns come only from the Grid.SetColumn
			// indexes 0 and 1 used below.
			var cashGrid = new Grid { RowSpacing = 16 };

			var buttonSuprimento = CreatePrimaryButton("Suprimento (+)");
			buttonSuprimento.Clicked += ButtonSuprimento_Clicked;
			Grid.SetColumn(buttonSuprimento, 0);
			Grid.SetRow(buttonSuprimento, 0);
			cashGrid.Children.Add(buttonSuprimento);

			// The label starts without text. Supply amounts show in green and withdrawal amounts
			// in red.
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

			// The ScrollView keeps the lower card reachable when the stack is taller than the
			// screen.
			Content = new ScrollView { Content = content };
		}

		/// <summary>
		/// Event handlers must return void, so the awaited FecharCaixa call runs inside an async
		/// void method. Any exception it throws is not caught here.
		/// </summary>
		async void Fechamento_Clicked (object sender, EventArgs e)
		{
			await FecharCaixa();
		}

		private static Color PrimaryColor
		{
			// The resource is looked up again on each access rather than cached. The stored value
			// must be a Color for the cast to work.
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
