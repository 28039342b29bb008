// Stand-in for Jarvis.Components.Xamarin.Forms.Popups: a required-text prompt built on Page.DisplayPromptAsync.
using Jarvis.Components.Xamarin.Forms.Utils;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Jarvis.Components.Xamarin.Forms.Popups
{
    public class PopupResponse
    {
        /// <summary>False when the prompt was cancelled.</summary>
        public bool Result { get; set; }
        public string Text { get; set; }
    }

    public static class Popup
    {
        /// <summary>True while an Entry prompt is on screen.</summary>
        public static bool IsOpen { get; set; }

        /// <summary>
        /// Prompts (OK / Cancelar) until the answer is not blank, the repeated prompts showing requiredMessage.
        /// The two colours and isPassword have no effect on the prompt.
        /// </summary>
        public static async Task<PopupResponse> Entry(Page page, string title, Color color, Color textColor, string placeholder,
            string requiredMessage, EntryKeyboardType keyboardType, bool isPassword)
        {
            IsOpen = true;
            try
            {
                string message = null;
                while (true)
                {
                    var text = await page.DisplayPromptAsync(title, message, "OK", "Cancelar", placeholder, keyboard: keyboardType.ToKeyboard());
                    if (text == null)
                        return new PopupResponse();
                    if (!string.IsNullOrWhiteSpace(text))
                        return new PopupResponse { Result = true, Text = text };
                    message = requiredMessage;
                }
            }
            finally
            {
                IsOpen = false;
            }
        }
    }
}
