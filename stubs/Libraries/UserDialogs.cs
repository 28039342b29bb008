// Stand-in for Acr.UserDialogs: the loading overlay is reported to the host instead of drawn.
using System;

namespace Acr.UserDialogs
{
    public interface IUserDialogs
    {
        void ShowLoading(string title = null);
        void HideLoading();
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; } = new UserDialogs();

        /// <summary>Host hook: raised with the text by ShowLoading and with null by HideLoading.</summary>
        public static event Action<string> Loading;

        public void ShowLoading(string title = null) => Loading?.Invoke(title ?? "");

        public void HideLoading() => Loading?.Invoke(null);
    }
}
