// Stand-in for the phone's screen and touch: a text screen. It prints the top page's visible controls
// (x:Name, text, value, enabled state, list rows), the open dialog, the loading message and what the
// phone opened, and takes one command a line from a reader, printing the screen again after each:
//   show | tap <name or text> | type <name> <text> | select <name> <index or text>
//   answer <button or text> | touch <name> <x> <y> [<x> <y>...] | scan <image path> | push <json>
//   back | quit
// A name or text that several controls share takes "#n" for the n-th of them (tap Del#2).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using System.Text;
using System.Text.Json;
using Acr.UserDialogs;
using Plugin.FirebasePushNotification;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using Xamarin.Essentials;
using Xamarin.Forms.Internals;
using ZXing.Net.Mobile.Forms;

namespace Xamarin.Forms.Platform.Android
{
    public class Screen
    {
        readonly TextReader input;
        readonly TextWriter output;
        int openedShown;
        long touchId;

        public Screen(TextReader input, TextWriter output)
        {
            this.input = input;
            this.output = output;
            lock (Launcher.Opened)
            {
                openedShown = Launcher.Opened.Count;
            }
        }

        /// <summary>
        /// A visible control: its x:Name (or null), the text it shows, and for a list row its list and
        /// row index.
        /// </summary>
        public class Control
        {
            public Element Element { get; set; }

            public string Name { get; set; }

            public string Text { get; set; }

            public string Line { get; set; }

            public bool Tappable { get; set; }

            public int Depth { get; set; }

            public ListView List { get; set; }

            public int Row { get; set; }
        }

        /// <summary>
        /// Shows the screen, then runs commands until quit or the end of the input; the app then stops.
        /// </summary>
        public void Run()
        {
            Show();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!Execute(line))
                {
                    return;
                }
            }
            Host.Stop();
        }

        /// <summary>
        /// Runs one command and prints the screen after it; false after quit.
        /// </summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            var space = line.IndexOf(' ');
            var command = space < 0 ? line : line.Substring(0, space);
            var argument = space < 0 ? "" : line.Substring(space + 1).Trim();
            string message = null;
            try
            {
                command = command.ToLowerInvariant();
                // An open dialog, and the loading overlay, keep the user's hands off the page.
                var touchesPage = new[] { "tap", "type", "select", "touch", "scan", "back" }.Contains(command);
                if (touchesPage && Host.Dialogs.Count > 0)
                {
                    message = "A dialog is open: answer it first.";
                    command = "show";
                }
                else if (touchesPage && UserDialogs.LoadingMessage != null)
                {
                    message = "The app is loading: wait.";
                    command = "show";
                }
                switch (command)
                {
                    case "":
                    case "show":
                        break;
                    case "tap":
                        message = Host.Invoke(() => Tap(argument));
                        break;
                    case "type":
                        message = Host.Invoke(() => Type(argument));
                        break;
                    case "select":
                        message = Host.Invoke(() => Select(argument));
                        break;
                    case "answer":
                        message = Host.Answer(argument) ? null : "No open dialog has the button " + argument + ".";
                        break;
                    case "touch":
                        message = Host.Invoke(() => Touch(argument));
                        break;
                    case "scan":
                        message = Host.Invoke(() => Scan(argument));
                        break;
                    case "push":
                        message = Push(argument);
                        break;
                    case "back":
                        message = Host.Invoke(() => Host.App.MainPage.SendBackButtonPressed()) ? null : "Back on the first page: the app would close.";
                        break;
                    case "quit":
                        Host.Stop();
                        return false;
                    default:
                        message = "Commands: show, tap <name or text>, type <name> <text>, select <name> <index or text>, answer <button or text>, "
                            + "touch <name> <x> <y> [<x> <y>...], scan <image path>, push <json>, back, quit.";
                        break;
                }
            }
            catch (Exception ex)
            {
                message = "Error: " + ex.Message;
            }
            if (message != null)
            {
                output.WriteLine("> " + message);
            }
            Host.Settle();
            Show();
            return true;
        }

        public void Show()
        {
            output.Write(Render());
            output.Flush();
        }

        /// <summary>
        /// What the screen shows now, as printed.
        /// </summary>
        public string Render()
        {
            return Host.Invoke(() =>
            {
                var text = new StringBuilder();
                var page = Host.TopPage;
                var title = string.IsNullOrEmpty(page?.Title) ? "" : $" \"{page.Title}\"";
                text.AppendLine($"--- {page?.GetType().Name}{title} ---");
                if (page != null)
                {
                    foreach (var control in Controls(page))
                    {
                        text.Append(' ', 2 * control.Depth + 2).AppendLine(control.Line);
                    }
                }
                if (UserDialogs.LoadingMessage != null)
                {
                    text.AppendLine($"[loading] {UserDialogs.LoadingMessage}");
                }
                var dialog = Host.Dialogs.LastOrDefault();
                if (dialog != null)
                {
                    text.AppendLine(dialog.ToString());
                }
                lock (Launcher.Opened)
                {
                    foreach (var opened in Launcher.Opened.Skip(openedShown))
                    {
                        text.AppendLine($"[opened] {opened}");
                    }
                    openedShown = Launcher.Opened.Count;
                }
                return text.ToString();
            });
        }

        /// <summary>
        /// The visible controls of the page, in order.
        /// </summary>
        public static List<Control> Controls(Page page)
        {
            var controls = new List<Control>();
            Walk(page, new Dictionary<Element, string>(), controls, 0);
            return controls;
        }

        /// <summary>
        /// The control with this x:Name, or else with this text (whole, then in part, those that take a
        /// tap first); "#n" picks the n-th of several.
        /// </summary>
        public static Control Find(Page page, string nameOrText)
        {
            var index = 1;
            var hash = nameOrText.LastIndexOf('#');
            if (hash > 0 && int.TryParse(nameOrText.Substring(hash + 1), out var n))
            {
                index = n;
                nameOrText = nameOrText.Substring(0, hash);
            }
            var controls = Controls(page);
            var matches = controls.Where(c => Same(c.Name, nameOrText)).ToList();
            if (matches.Count == 0)
            {
                matches = controls.Where(c => Same(c.Text, nameOrText)).OrderBy(c => !c.Tappable).ToList();
            }
            if (matches.Count == 0)
            {
                matches = controls.Where(c => c.Text != null && c.Text.IndexOf(nameOrText.Trim(), StringComparison.OrdinalIgnoreCase) >= 0).OrderBy(c => !c.Tappable).ToList();
            }
            if (matches.Count == 0)
            {
                // A control with no name is found by its kind, as printed (Entry#2).
                matches = controls.Where(c => c.Name == null && Same(c.Element.GetType().Name, nameOrText)).ToList();
            }
            return matches.Skip(index - 1).FirstOrDefault();
        }

        static bool Same(string a, string b)
        {
            return a != null && string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        static void Walk(Element element, Dictionary<Element, string> names, List<Control> controls, int depth)
        {
            // Only IsVisible hides a control here. A control scrolled out of view or laid beyond
            // the screen, and every row of a list, is still listed and can be tapped, unlike on a
            // phone.
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            // Names given by x:Name are the fields the XAML compiler generated in the class of the
            // page or control the XAML belongs to.
            foreach (var field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (field.IsDefined(typeof(GeneratedCodeAttribute)) && field.GetValue(element) is Element named && !names.ContainsKey(named))
                {
                    names[named] = field.Name;
                }
            }
            names.TryGetValue(element, out var name);
            if (name == null && !string.IsNullOrEmpty(element.StyleId) && element.StyleId != element.GetType().FullName)
            {
                name = element.StyleId;
            }

            var control = Describe(element, name);
            if (control != null)
            {
                control.Depth = depth;
                controls.Add(control);
            }
            if (element is ListView list)
            {
                var rows = list.TemplatedItems;
                for (var i = 0; i < rows.Count; i++)
                {
                    var cell = rows[i];
                    var inside = new List<Control>();
                    if (cell is ViewCell viewCell)
                    {
                        Walk(viewCell.View, names, inside, depth + 2);
                    }
                    var text = cell is TextCell textCell
                        ? string.Join(" ", new[] { textCell.Text, textCell.Detail }.Where(t => !string.IsNullOrEmpty(t)))
                        : string.Join(" | ", inside.Where(c => c.Element is Label).Select(c => c.Text));
                    controls.Add(new Control { Element = cell, Text = text, Line = $"row {i + 1}: \"{text}\"", Depth = depth + 1, List = list, Row = i, Tappable = true });
                    controls.AddRange(inside.Where(c => !(c.Element is Label)));
                }
                return;
            }
            foreach (var child in element.LogicalChildren)
            {
                Walk(child, names, controls, control == null ? depth : depth + 1);
            }
        }

        static Control Describe(Element element, string name)
        {
            string kind = element.GetType().Name;
            string text = null;
            string value = null;
            var tappable = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (element)
            {
                case Label label:
                    text = label.FormattedText?.ToString() ?? label.Text;
                    if (string.IsNullOrEmpty(text) && name == null && !tappable)
                    {
                        return null;
                    }
                    break;
                case Button button:
                    text = string.IsNullOrEmpty(button.Text) ? ImageName(button.ImageSource) : button.Text;
                    break;
                case ImageButton imageButton:
                    text = ImageName(imageButton.Source);
                    break;
                case Image image:
                    if (name == null && !tappable)
                    {
                        return null;
                    }
                    text = ImageName(image.Source);
                    break;
                case Entry entry:
                    value = Quote(entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text);
                    if (string.IsNullOrEmpty(entry.Text) && !string.IsNullOrEmpty(entry.Placeholder))
                    {
                        value += $" (placeholder \"{entry.Placeholder}\")";
                    }
                    break;
                case Editor editor:
                    value = Quote(editor.Text);
                    break;
                case Switch toggle:
                    value = toggle.IsToggled ? "on" : "off";
                    break;
                case CheckBox check:
                    value = check.IsChecked ? "checked" : "unchecked";
                    break;
                case Slider slider:
                    value = slider.Value.ToString("0.##", CultureInfo.InvariantCulture);
                    break;
                case Picker picker:
                    value = (picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? Quote(picker.Items[picker.SelectedIndex]) : $"({picker.Title})")
                        + $" items: {string.Join(" | ", picker.Items)}";
                    break;
                case DatePicker datePicker:
                    value = datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case ActivityIndicator indicator:
                    if (!indicator.IsRunning)
                    {
                        return null;
                    }
                    value = "(busy)";
                    break;
                case SKCanvasView canvas:
                    // What the canvas draws can't be read here: the app's own view's plain values are shown instead.
                    value = $"{canvas.Width:0}x{canvas.Height:0}" + string.Concat(canvas.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                        .Where(f => f.FieldType == typeof(BindableProperty) && f.DeclaringType.Assembly != typeof(SKCanvasView).Assembly)
                        .Select(f => (BindableProperty)f.GetValue(null))
                        .Where(p => p.ReturnType.IsPrimitive || p.ReturnType == typeof(string))
                        .Select(p => $" {p.PropertyName}={Convert.ToString(canvas.GetValue(p), CultureInfo.InvariantCulture)}"));
                    break;
                case ZXingScannerView scanner:
                    value = scanner.IsScanning ? "(camera scanning)" : "(camera)";
                    break;
                case ListView _:
                    break;
                default:
                    if (name == null || !(element is View))
                    {
                        return null;
                    }
                    break;
            }
            var line = new StringBuilder(kind);
            if (name != null)
            {
                line.Append(' ').Append(name);
            }
            if (text != null)
            {
                line.Append(' ').Append(Quote(text));
            }
            if (value != null)
            {
                line.Append(' ').Append(value);
            }
            if (tappable)
            {
                line.Append(" [tap]");
            }
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                line.Append(" (disabled)");
            }
            var takesTaps = tappable || element is Button || element is ImageButton || element is Switch || element is CheckBox;
            return new Control { Element = element, Name = name, Text = text, Line = line.ToString(), Tappable = takesTaps };
        }

        static string Quote(string text)
        {
            return "\"" + (text ?? "").Replace("\n", "\\n") + "\"";
        }

        // The file an image comes from: an embedded resource keeps its id in the loader's closures.
        static string ImageName(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file:
                    return file.File;
                case UriImageSource uri:
                    return uri.Uri?.ToString();
                case StreamImageSource stream:
                    var id = CapturedText(stream.Stream);
                    return id == null ? null : string.Join(".", id.Split('.').Reverse().Take(2).Reverse());
                default:
                    return null;
            }
        }

        static string CapturedText(Delegate loader)
        {
            var target = loader?.Target;
            if (target == null)
            {
                return null;
            }
            foreach (var field in target.GetType().GetFields())
            {
                var value = field.GetValue(target);
                var text = value as string ?? CapturedText(value as Delegate);
                if (text != null)
                {
                    return text;
                }
            }
            return null;
        }

        Control Target(string nameOrText)
        {
            var control = Screen.Find(Host.TopPage, nameOrText);
            if (control == null)
            {
                throw new InvalidOperationException($"No control \"{nameOrText}\" on this page.");
            }
            return control;
        }

        // The first word, and the rest of the line.
        static (string, string) Split(string argument)
        {
            var space = argument.IndexOf(' ');
            return space < 0 ? (argument, "") : (argument.Substring(0, space), argument.Substring(space + 1).Trim());
        }

        string Tap(string argument)
        {
            var control = Target(argument);
            var element = control.Element;
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                return $"{argument} is disabled.";
            }
            if (control.List != null)
            {
                control.List.NotifyRowTapped(control.Row, (Cell)element);
                return null;
            }
            // A touch goes through input-transparent views to what lies under them.
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is VisualElement transparent && transparent.InputTransparent)
                {
                    element = transparent.Parent;
                }
            }
            if (element != control.Element)
            {
                return TapGesture(element) ? null : $"{argument} takes no touch now.";
            }
            switch (element)
            {
                case Button button:
                    button.SendPressed();
                    button.SendReleased();
                    button.SendClicked();
                    return null;
                case ImageButton imageButton:
                    imageButton.SendPressed();
                    imageButton.SendReleased();
                    imageButton.SendClicked();
                    return null;
                case CheckBox check:
                    check.IsChecked = !check.IsChecked;
                    return null;
                case Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                default:
                    return TapGesture(element) ? null : $"Tapping {argument} does nothing.";
            }
        }

        // Taps the nearest view, from element up, that has a tap gesture.
        static bool TapGesture(Element element)
        {
            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    // Each tap recognizer fires once, whatever its NumberOfTapsRequired. So one
                    // tap here also fires a recognizer that on a phone waits for a double tap.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }
                    return true;
                }
            }
            return false;
        }

        string Type(string argument)
        {
            var (nameOrText, text) = Split(argument);
            var control = Target(nameOrText);
            var input = control.Element as InputView ?? Descendants(control.Element).OfType<InputView>().FirstOrDefault();
            if (input == null)
            {
                return $"{nameOrText} takes no text.";
            }
            if (!input.IsEnabled || input.IsReadOnly)
            {
                return $"{nameOrText} is disabled.";
            }
            // The whole text goes in as one change, so TextChanged comes once rather than once per
            // key. There is no return key, so Completed is never sent. Neither MaxLength nor
            // Keyboard limits what goes in, as a phone's keyboard would.
            input.SetValue(VisualElement.IsFocusedPropertyKey, true);
            input.Text = text;
            input.SetValue(VisualElement.IsFocusedPropertyKey, false);
            return null;
        }

        string Select(string argument)
        {
            var (nameOrText, choice) = Split(argument);
            var element = Target(nameOrText).Element;
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                return $"{nameOrText} is disabled.";
            }
            switch (element)
            {
                case Picker picker:
                    var index = int.TryParse(choice, out var i) ? i : picker.Items.ToList().FindIndex(item => Same(item, choice));
                    if (index < 0 || index >= picker.Items.Count)
                    {
                        return $"{nameOrText} has no item {choice}.";
                    }
                    picker.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    picker.SelectedIndex = index;
                    picker.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                case DatePicker datePicker:
                    var date = DateTime.ParseExact(choice, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    datePicker.SetValue(VisualElement.IsFocusedPropertyKey, true);
                    datePicker.Date = date;
                    datePicker.SetValue(VisualElement.IsFocusedPropertyKey, false);
                    return null;
                default:
                    return $"{nameOrText} is not a picker.";
            }
        }

        // A finger goes down at the first point, moves through the others and lifts at the last.
        // As on the phone, a view that does not handle the press gets nothing more of the gesture.
        string Touch(string argument)
        {
            var (nameOrText, rest) = Split(argument);
            if (!(Target(nameOrText).Element is SKCanvasView canvas))
            {
                return $"{nameOrText} is not a canvas.";
            }
            var numbers = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToList();
            if (numbers.Count < 2 || numbers.Count % 2 != 0)
            {
                return "touch needs x y pairs.";
            }
            var points = Enumerable.Range(0, numbers.Count / 2).Select(i => new SKPoint(numbers[2 * i], numbers[2 * i + 1])).ToList();
            var id = ++touchId;
            var pressed = new SKTouchEventArgs(id, SKTouchAction.Pressed, points[0], true);
            canvas.SendTouch(pressed);
            if (!pressed.Handled)
            {
                return null;
            }
            foreach (var point in points.Skip(1))
            {
                canvas.SendTouch(new SKTouchEventArgs(id, SKTouchAction.Moved, point, true));
            }
            canvas.SendTouch(new SKTouchEventArgs(id, SKTouchAction.Released, points[points.Count - 1], false));
            return null;
        }

        string Scan(string path)
        {
            var scanner = Descendants(Host.TopPage).OfType<ZXingScannerView>().FirstOrDefault(s => s.IsVisible);
            if (scanner == null)
            {
                return "No camera on this page.";
            }
            var result = scanner.Feed(path);
            return result == null ? "The camera sees no code." : $"The camera read \"{result.Text}\".";
        }

        // The push service delivers a message: its data are the JSON object's members.
        static string Push(string json)
        {
            var data = new Dictionary<string, object>();
            foreach (var member in JsonDocument.Parse(json).RootElement.EnumerateObject())
            {
                data[member.Name] = member.Value.ValueKind == JsonValueKind.String ? member.Value.GetString() : member.Value.GetRawText();
            }
            CrossFirebasePushNotification.Current.Receive(data);
            return null;
        }

        static IEnumerable<Element> Descendants(Element element)
        {
            foreach (var child in element.LogicalChildren)
            {
                yield return child;
                foreach (var descendant in Descendants(child))
                {
                    yield return descendant;
                }
            }
        }
    }
}
