// Stands in for the phone platform: starts the app as a platform head does, shows its pages the
// way a renderer does (platform enabled, appearing and disappearing), shows its alerts, prints
// its screen and carries out typed commands on it.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Dortanex.Mobile.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Dortanex.Mobile.Phone
{
    public class Phone
    {
        public readonly MainThread MainThread = new MainThread();
        private readonly List<View> inputs = new List<View>();
        private Page shown;

        public NavigationPage Navigation { get; private set; }

        public Page CurrentPage => Navigation.CurrentPage;

        /// <summary>
        /// The alert that waits for an answer, or null.
        /// </summary>
        public AlertArguments Alert { get; private set; }

        public Phone()
        {
            var services = new PlatformServices(MainThread);
            Device.PlatformServices = services;
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(services);
            DependencyService.RegisterSingleton<IFileHelper>(new FileHelper());
        }

        public void Start()
        {
            MainThread.Enter();
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, alert) => Alert = alert);
            Navigation = (NavigationPage)new App().MainPage;
            Navigation.IsPlatformEnabled = true;
            Navigation.Pushed += (sender, e) => Show();
            Navigation.Popped += (sender, e) => Show();
            Show();
        }

        private void Show()
        {
            var page = Navigation.CurrentPage;
            shown?.SendDisappearing();
            shown = page;
            page.IsPlatformEnabled = true;
            page.SendAppearing();
        }

        /// <summary>
        /// Clicks a button, or runs the command of a view's tap recognizer; false when it has neither.
        /// </summary>
        public bool Tap(View view)
        {
            if (view is Button button)
            {
                ((IButtonController)button).SendClicked();
                return true;
            }
            var recognizer = view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (recognizer == null)
                return false;
            recognizer.Command?.Execute(recognizer.CommandParameter);
            return true;
        }

        /// <summary>
        /// Answers the waiting alert with its accept or its cancel text; false for any other text.
        /// </summary>
        public bool Answer(string choice)
        {
            if (choice != Alert.Accept && choice != Alert.Cancel)
                return false;
            var alert = Alert;
            Alert = null;
            alert.SetResult(choice == alert.Accept);
            return true;
        }

        /// <summary>
        /// Carries out one typed command on the last printed screen; returns what is wrong with it,
        /// or null when it was done.
        /// </summary>
        public string Do(string line)
        {
            line = line.Trim();
            if (Alert != null)
                return Answer(line) ? null : "Answer " + string.Join(" or ", Choices(Alert)) + ".";
            var parts = line.Split(new[] { ' ' }, 3);
            if (parts[0] == "back")
            {
                if (Navigation.StackDepth < 2)
                    return "There is no page to go back to.";
                Navigation.PopAsync();
                return null;
            }
            if (!new[] { "tap", "type", "pick", "toggle" }.Contains(parts[0]))
                return "Unknown command: " + line;
            if (parts.Length < 2 || !int.TryParse(parts[1], out var number) || number < 1 || number > inputs.Count)
                return "No such element: " + line;
            var view = inputs[number - 1];
            var text = parts.Length > 2 ? parts[2] : "";
            switch (parts[0])
            {
                case "tap":
                    if (Tap(view))
                        return null;
                    break;
                case "type" when view is Entry entry:
                    entry.Text = text;
                    return null;
                case "toggle" when view is Switch toggle:
                    toggle.IsToggled = !toggle.IsToggled;
                    return null;
                case "pick" when view is Picker picker:
                    if (!picker.Items.Contains(text))
                        return "No such item: " + text;
                    picker.SelectedIndex = picker.Items.IndexOf(text);
                    return null;
            }
            return $"#{number} can't take {parts[0]}.";
        }

        /// <summary>
        /// The current page's title and visible elements in layout order, the waiting alert last;
        /// each element that takes input is numbered for the commands.
        /// </summary>
        public string Screen()
        {
            inputs.Clear();
            var text = new StringBuilder();
            text.AppendLine("== " + CurrentPage.Title + " ==");
            Print(((ContentPage)CurrentPage).Content, 0, text);
            if (Alert != null)
                text.AppendLine($"!! {Alert.Title}: {Alert.Message} ({string.Join(" / ", Choices(Alert))})");
            return text.ToString();
        }

        private static IEnumerable<string> Choices(AlertArguments alert)
        {
            return new[] { alert.Accept, alert.Cancel }.Where(choice => choice != null);
        }

        private void Print(Element element, int depth, StringBuilder text)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            string line = null;
            switch (element)
            {
                case Label label:
                    line = label.Text;
                    break;
                case Entry entry:
                    line = $"[{entry.Placeholder}] {entry.Text}";
                    break;
                case Switch toggle:
                    line = toggle.IsToggled ? "(on)" : "(off)";
                    break;
                case Picker picker:
                    line = $"<{picker.Title}> {picker.SelectedItem}   ({string.Join(" | ", picker.Items)})";
                    break;
                case Button button:
                    line = $"[ {button.Text} ]";
                    break;
                case Image image:
                    line = (image.Source as FileImageSource)?.File;
                    break;
            }
            if (element is Entry || element is Switch || element is Picker || element is Button
                || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any()))
            {
                inputs.Add((View)element);
                line = $"#{inputs.Count} {line}".TrimEnd();
            }
            if (!string.IsNullOrEmpty(line))
                text.Append(' ', depth * 2).AppendLine(line.Replace("\n", "\n" + new string(' ', depth * 2)));
            IEnumerable<Element> children = ((IElementController)element).LogicalChildren;
            if (element is Grid)
                children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
            foreach (var child in children)
                Print(child, depth + 1, text);
        }
    }
}
