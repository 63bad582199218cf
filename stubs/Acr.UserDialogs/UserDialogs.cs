// Stand-in for the Acr.UserDialogs package: the phone's loading overlay and text prompt.
// ShowLoading/HideLoading keep the shown message in LoadingMessage (null when none is shown), for
// the screen to print. PromptAsync hands the prompt to PromptHandler, which the host installs to
// show it on the screen and answer it; with no handler installed the prompt is cancelled.
using System;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public class PromptConfig
    {
        public string Message { get; set; }

        public string Title { get; set; }

        public string OkText { get; set; }

        public string CancelText { get; set; }

        public string Placeholder { get; set; }
    }

    public class PromptResult
    {
        public PromptResult(bool ok, string value)
        {
            Ok = ok;
            Value = value;
        }

        public bool Ok { get; }

        public string Value { get; }
    }

    public class UserDialogs
    {
        public static UserDialogs Instance { get; } = new UserDialogs();

        public static string LoadingMessage { get; private set; }

        public static Func<PromptConfig, Task<PromptResult>> PromptHandler { get; set; }

        public void ShowLoading(string title)
        {
            LoadingMessage = title ?? "";
        }

        public void HideLoading()
        {
            LoadingMessage = null;
        }

        public Task<PromptResult> PromptAsync(string message, string title, string okText, string cancelText, string placeholder)
        {
            var config = new PromptConfig { Message = message, Title = title, OkText = okText, CancelText = cancelText, Placeholder = placeholder };
            var handler = PromptHandler;
            return handler != null ? handler(config) : Task.FromResult(new PromptResult(false, null));
        }
    }
}
