// Stand-in for the phone's dialog windows: Xamarin.Forms' alerts, action sheets and prompts (sent by
// pages through MessagingCenter) and Acr.UserDialogs' prompt. Each stays open until the user answers
// it with one of its buttons, or, for a prompt, with the text typed in.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class Dialog
    {
        readonly Func<string, bool> answer;

        Dialog(string kind, string title, string message, IEnumerable<string> buttons, Func<string, bool> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => b != null).ToList();
            this.answer = answer;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public string Placeholder { get; private set; }

        public override string ToString()
        {
            var text = string.Join(" - ", new[] { Title, Message }.Where(t => !string.IsNullOrEmpty(t)));
            var placeholder = Placeholder == null ? "" : $" (placeholder \"{Placeholder}\")";
            return $"[{Kind}] {text}{placeholder}  buttons: {string.Join(" | ", Buttons)}";
        }

        /// <summary>
        /// Presses the button with this text; a prompt takes any other text as typed in, then accepted.
        /// False when the dialog has no such button.
        /// </summary>
        internal bool Answer(string text)
        {
            return answer(text);
        }

        static bool Is(string button, string text)
        {
            return button != null && string.Equals(button.Trim(), text.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        internal static Dialog Alert(AlertArguments args)
        {
            return new Dialog("alert", args.Title, args.Message, new[] { args.Accept, args.Cancel }, text =>
            {
                if (!Is(args.Accept, text) && !Is(args.Cancel, text))
                {
                    return false;
                }
                args.SetResult(Is(args.Accept, text));
                return true;
            });
        }

        internal static Dialog ActionSheet(ActionSheetArguments args)
        {
            var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null).ToList();
            return new Dialog("action sheet", args.Title, null, buttons, text =>
            {
                var button = buttons.FirstOrDefault(b => Is(b, text));
                if (button == null)
                {
                    return false;
                }
                args.SetResult(button);
                return true;
            });
        }

        internal static Dialog Prompt(PromptArguments args)
        {
            return new Dialog("prompt", args.Title, args.Message, new[] { args.Accept, args.Cancel }, text =>
            {
                // The typed text comes back whole: the arguments' MaxLength and Keyboard are not
                // applied here, whereas a phone's prompt field stops at MaxLength and offers only
                // that keyboard's keys.
                args.SetResult(Is(args.Cancel, text) ? null : Is(args.Accept, text) ? args.InitialValue ?? "" : text);
                return true;
            }) { Placeholder = args.Placeholder };
        }

        internal static Dialog Prompt(PromptConfig config, TaskCompletionSource<PromptResult> result)
        {
            return new Dialog("prompt", config.Title, config.Message, new[] { config.OkText, config.CancelText }, text =>
            {
                result.SetResult(new PromptResult(!Is(config.CancelText, text), Is(config.CancelText, text) || Is(config.OkText, text) ? "" : text));
                return true;
            }) { Placeholder = config.Placeholder };
        }
    }
}
