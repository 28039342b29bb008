// Stands in for the phone's user: runs the app headless and drives its screens with text commands.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using CaldaRio.App.Views;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace CaldaRio.Host
{
    /// <summary>
    /// Settings that Start hands to the session. SetUp reads Server, Data, Out and Printers, and
    /// Wait uses Timeout as the longest time it polls for the app to rest.
    /// </summary>
    public class PhoneOptions
    {
        public string Server = "http://127.0.0.1:5080/";
        public string Data = "data";
        public string Out = "out";
        /// <summary>
        /// Each pair is the name and the value from one --printer NAME=VALUE argument, kept in the
        /// order given, with duplicates kept. SetUp turns the list into the paired device list.
        /// </summary>
        public List<KeyValuePair<string, string>> Printers = new List<KeyValuePair<string, string>>();
        /// <summary>
        /// Once this much time passes without the app resting, Wait prints a timeout line and
        /// returns what was printed so far.
        /// </summary>
        public TimeSpan Timeout = TimeSpan.FromSeconds(60);
    }

    /// <summary>
    /// One thing the screen shows: its line for `show`, the text or name it is found by, what a tap
    /// does and, for a list row, the views inside.
    /// </summary>
    class Seen
    {
        /// <summary>
        /// This is null for the label entries that Rows builds from a TextCell, because those
        /// entries have no view behind them.
        /// </summary>
        public Element Element;
        public string Line;
        public string Text;
        public string Name;
        /// <summary>
        /// This holds a second name that Field also matches: the placeholder for entries and search
        /// bars, and the x:Name for pickers, whose Name becomes the title.
        /// </summary>
        public string Alias;
        /// <summary>
        /// When this is null the entry can't be tapped, and Find skips it.
        /// </summary>
        public Action Tap;
        /// <summary>
        /// This is filled only for list rows, by Rows. Find matches a row by its non-button
        /// entries, and "tap row &gt; item" searches here.
        /// </summary>
        public List<Seen> Inside = new List<Seen>();
    }

    public partial class Phone : IDisposable
    {
        /// <summary>
        /// Only one session is live at a time. The platform services, MessagingCenter subscriptions
        /// and app statics are process-wide, so Start disposes this session before it makes a new
        /// one.
        /// </summary>
        static Phone current;

        readonly PhoneOptions options;
        /// <summary>
        /// All app code runs on this loop's thread. The caller's thread only posts work and polls.
        /// </summary>
        readonly MainLoop loop = new MainLoop();
        /// <summary>
        /// This collects the lines printed during the current Wait. The loop thread writes to it
        /// and the caller's thread reads it, so every access takes the lock.
        /// </summary>
        readonly List<string> output = new List<string>();
        /// <summary>
        /// This holds the open alerts, oldest first, with their display lines. Answer resolves only
        /// the first one, and while any is open, Wait treats the app as resting.
        /// </summary>
        readonly List<KeyValuePair<object, string>> dialogs = new List<KeyValuePair<object, string>>();
        /// <summary>
        /// This holds the pages that were visible after the last Sync pass. The next pass compares
        /// against it to decide which pages get Disappearing and which get Appearing.
        /// </summary>
        List<Page> shown = new List<Page>();
        Application app;

        /// <summary>
        /// What the start printed: alerts, loading texts and the first page.
        /// </summary>
        public List<string> Started;

        /// <summary>
        /// The constructor is private, so sessions are made only by Start, which also boots them.
        /// </summary>
        Phone(PhoneOptions options)
        {
            this.options = options;
        }

        /// <summary>
        /// Starts the app on a fresh main loop, runs OnStart and waits until it rests. Ends the
        /// session started before, if any.
        /// </summary>
        public static Phone Start(PhoneOptions options)
        {
            current?.Dispose();
            // A phone in Brazil.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo("pt-BR");
            var phone = current = new Phone(options);
            phone.Boot();
            return phone;
        }

        void Boot()
        {
            // The message goes into the command's output so that the script shows the failure. The
            // full exception goes to standard error.
            loop.Error = ex =>
            {
                Print("error: " + ex.GetBaseException().Message);
                Console.Error.WriteLine(ex);
            };
            // Sync runs after every work item, so page changes made by any command, timer or
            // continuation fire their Appearing and Disappearing events before the loop counts as
            // idle.
            loop.AfterEach = Sync;
            Device.PlatformServices = loop;
            // Clearing the default ticker drops the one from an earlier session, so the next
            // ticker is made by this loop's CreateTicker.
            Ticker.SetDefault(null);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.Register<SystemResources>();
            // Alerts, prompts and action sheets arrive as MessagingCenter messages. Open records
            // each one as a pending dialog instead of showing it.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, a) => Open(a, a.Title, a.Message, a.Accept, a.Cancel));
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, a) => Open(a, a.Title, a.Message, a.Accept, a.Cancel));
            // Destruction and Cancel are added to the action sheet's buttons. Open drops whichever
            // of them is null.
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, a) =>
                Open(a, a.Title, null, a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).ToArray()));
            // SetUp has to run before the app is created so that settings, services and printers
            // are in place when the app's constructor and OnStart run.
            SetUp();
            // The app is built on the loop thread. Sync runs before SendStart so that the main
            // page is enabled and has appeared before OnStart runs.
            Started = Wait(() =>
            {
                app = CreateApp();
                Sync();
                app.SendStart();
            });
        }

        /// <summary>
        /// Unsubscribing keeps a later session from receiving this session's dialogs. After Stop
        /// the loop takes no new work. The current session is cleared only if it is still this one.
        /// </summary>
        public void Dispose()
        {
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
            MessagingCenter.Unsubscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName);
            TearDown();
            loop.Stop();
            if (current == this)
                current = null;
        }

        void Print(string line)
        {
            lock (output)
                output.Add(line);
        }

        /// <summary>
        /// For example, the title "Save", the message "Done?" and the buttons Yes and null give
        /// "alert: Save: Done? [Yes, No]" is wrong, since the null is dropped: they give "alert:
        /// Save: Done? [Yes]". Empty titles or messages are left out, along with the ": " between
        /// them.
        /// </summary>
        void Open(object dialog, string title, string message, params string[] buttons)
        {
            var text = string.Join(": ", new[] { title, message }.Where(x => !string.IsNullOrEmpty(x)));
            var line = $"alert: {text} [{string.Join(", ", buttons.Where(x => x != null))}]";
            lock (dialogs)
                dialogs.Add(new KeyValuePair<object, string>(dialog, line));
            Print(line);
        }

        /// <summary>
        /// Runs one command on the main loop, waits until the app rests and returns what it printed.
        /// </summary>
        public List<string> Run(string command)
        {
            // The first word is the verb and the trimmed remainder is its argument. For example,
            // "type code 123" gives the verb "type" and the argument "code 123", and a bare "back"
            // gives an empty argument.
            command = command.Trim();
            var space = command.IndexOf(' ');
            var verb = space < 0 ? command : command.Substring(0, space);
            var rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            // The show command returns the screen listing instead of the printed output, so the
            // output that Wait collects, including its page line, is discarded here.
            if (verb == "show")
            {
                var lines = new List<string>();
                Wait(() => lines = Show());
                return lines;
            }
            return Wait(() => Do(verb, rest));
        }

        /// <summary>
        /// This clears the output, posts the action and polls every 10 ms. It stops after three
        /// polls in a row find the loop idle with either no async void methods pending or an alert
        /// open. An async method waiting on an alert never ends by itself, so an open alert counts
        /// as resting. After that it appends the top page's title and returns a copy of the output.
        /// </summary>
        List<string> Wait(Action action)
        {
            lock (output)
                output.Clear();
            loop.Invoke(action);
            var watch = Stopwatch.StartNew();
            var calm = 0;
            while (calm < 3)
            {
                if (watch.Elapsed > options.Timeout)
                {
                    Print($"timeout: the app did not rest in {options.Timeout.TotalSeconds} s");
                    break;
                }
                Thread.Sleep(10);
                bool open;
                lock (dialogs)
                    open = dialogs.Count > 0;
                calm = loop.Idle && (loop.Operations == 0 || open) ? calm + 1 : 0;
            }
            Print("page: " + Title(Top()));
            lock (output)
                return output.ToList();
        }

        void Do(string verb, string rest)
        {
            var screen = Screen();
            // This adds the views inside rows, one level deep, so that type, pick and set can
            // reach fields inside list cells.
            var all = screen.Concat(screen.SelectMany(x => x.Inside)).ToList();
            // Every command except answer is refused while an alert is open, which keeps the
            // script's steps in the same order a user would have to follow.
            lock (dialogs)
                if (dialogs.Count > 0 && verb != "answer")
                {
                    Print("error: an alert is open: answer it first");
                    return;
                }
            switch (verb)
            {
                case "":
                    break;
                case "tap":
                    // "tap row > item" first finds the row whose labels show the text before " >
                    // ", then taps the entry inside it that shows the rest. For example, "tap
                    // Order 5 > Delete" finds the row showing "Order 5" and taps its "Delete"
                    // entry. If no row matches, Find prints an error and the second part is
                    // searched across all entries.
                    var split = rest.IndexOf(" > ", StringComparison.Ordinal);
                    if (split < 0)
                        Find(screen, rest)?.Tap();
                    else
                        Find(Find(screen.Where(x => x.Inside.Count > 0), rest.Substring(0, split).Trim())?.Inside ?? all, rest.Substring(split + 3).Trim())?.Tap();
                    break;
                case "type":
                    // Field takes the field name off the front of rest, and what remains is the
                    // text to type. For example, "code 123" sets the field named "code" to "123".
                    var input = Field(all, ref rest, x => x is Entry || x is SearchBar) as InputView;
                    if (input != null)
                        input.Text = rest;
                    break;
                case "pick":
                    if (Field(all, ref rest, x => x is Picker) is Picker picker)
                    {
                        // The item must match exactly, including case. When it doesn't, IndexOf
                        // returns -1, which clears the selection, and the command prints an error.
                        picker.SelectedIndex = picker.Items.IndexOf(rest);
                        if (picker.SelectedIndex < 0)
                            Print($"error: no item {rest}");
                    }
                    break;
                case "set":
                    var field = Field(all, ref rest, x => x is DatePicker || x is TimePicker);
                    if (field is DatePicker date)
                        date.Date = DateTime.ParseExact(rest, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    if (field is TimePicker time)
                        time.Time = TimeSpan.ParseExact(rest, "hh\\:mm", CultureInfo.InvariantCulture);
                    break;
                case "answer":
                    Answer(rest);
                    break;
                case "scan":
                    Scan(Top(), rest);
                    break;
                case "back":
                    Back();
                    break;
                case "refresh":
                    // Only the first list in screen order that has pull-to-refresh enabled is
                    // refreshed.
                    var list = all.Select(x => x.Element).OfType<ListView>().FirstOrDefault(x => x.IsPullToRefreshEnabled);
                    if (list == null)
                        Print("error: nothing to refresh");
                    else
                    {
                        // IsRefreshing is set first, as a pull gesture would set it. Then
                        // SendRefreshing raises the list's refresh event and command.
                        list.IsRefreshing = true;
                        list.SendRefreshing();
                    }
                    break;
                default:
                    Print($"error: unknown command {verb}");
                    break;
            }
        }

        /// <summary>
        /// The first thing to tap that shows text (a row: in one of its labels): exactly, then in
        /// any case, then as a part.
        /// </summary>
        Seen Find(IEnumerable<Seen> items, string text)
        {
            // Each test is tried on every tappable entry before the next test is tried, so an
            // exact match anywhere wins over an earlier partial match. For example, with "Save
            // all" listed before "Save", the text "save" fails the exact test, and the
            // case-insensitive test then picks "Save".
            var tests = new Func<string, bool>[]
            {
                x => x == text,
                x => string.Equals(x, text, StringComparison.OrdinalIgnoreCase),
                x => x != null && x.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0
            };
            var list = items.Where(x => x.Tap != null).ToList();
            var found = tests.Select(test => list.FirstOrDefault(x => x.Inside.Count == 0 ? test(x.Text)
                : x.Inside.Any(y => !(y.Element is Button) && test(y.Text)))).FirstOrDefault(x => x != null);
            if (found == null)
                Print($"error: nothing to tap shows {text}");
            return found;
        }

        /// <summary>
        /// Finds the field named by the first word (or "quoted words") of rest, by its x:Name,
        /// placeholder or title, and leaves the remainder in rest.
        /// </summary>
        Element Field(List<Seen> all, ref string rest, Func<Element, bool> kind)
        {
            var quoted = rest.StartsWith("\"");
            var end = quoted ? rest.IndexOf('"', 1) : rest.IndexOf(' ');
            var name = end < 0 ? rest.Trim('"') : rest.Substring(quoted ? 1 : 0, quoted ? end - 1 : end);
            rest = end < 0 ? "" : rest.Substring(end + 1).Trim();
            // The name is compared with both Name and Alias, ignoring case, and the first field of
            // the right kind in screen order is taken.
            var found = all.FirstOrDefault(x => kind(x.Element) && new[] { x.Name, x.Alias }.Any(y => string.Equals(y, name, StringComparison.OrdinalIgnoreCase)));
            if (found == null)
                Print($"error: no field {name}");
            return found?.Element;
        }

        /// <summary>
        /// Only the oldest alert is answered. An alert needs its accept or cancel text, a prompt
        /// takes any text (an empty answer cancels it with null), and an action sheet needs one of
        /// its buttons. If the text doesn't fit, the alert stays open.
        /// </summary>
        void Answer(string text)
        {
            object dialog;
            lock (dialogs)
                dialog = dialogs.FirstOrDefault().Key;
            switch (dialog)
            {
                case AlertArguments a when text == a.Accept || text == a.Cancel:
                    a.SetResult(text == a.Accept);
                    break;
                case PromptArguments p:
                    p.SetResult(text == "" ? null : text);
                    break;
                case ActionSheetArguments s when s.Buttons.Contains(text) || text == s.Cancel || text == s.Destruction:
                    s.SetResult(text);
                    break;
                default:
                    Print(dialog == null ? "error: no alert is open" : $"error: the alert has no button {text}");
                    return;
            }
            lock (dialogs)
                dialogs.RemoveAt(0);
        }

        void Back()
        {
            // The back press goes to the top modal page first, and if the page doesn't handle it,
            // the modal is popped. With no modal open, the main page gets the press, and an
            // unhandled press means the app would close.
            var modals = app.MainPage.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals.Last().SendBackButtonPressed())
                    app.MainPage.Navigation.PopModalAsync();
            }
            else if (!app.MainPage.SendBackButtonPressed())
                Print("exit: the back button leaves the app");
        }

        /// <summary>
        /// The page on top: the last modal page, or the main page, down through navigation and
        /// detail pages.
        /// </summary>
        Page Top() => Leaf(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage);

        /// <summary>
        /// Leaf follows only the current page of a navigation page and the detail of a
        /// master-detail page. Any other page, a tabbed page for example, is returned as it is.
        /// </summary>
        static Page Leaf(Page page) =>
            page is NavigationPage navigation ? Leaf(navigation.CurrentPage)
            : page is MasterDetailPage master ? Leaf(master.Detail)
            : page;

        /// <summary>
        /// When the page has no title, its type name is used instead. A null page gives null.
        /// </summary>
        static string Title(Page page) => string.IsNullOrEmpty(page?.Title) ? page?.GetType().Name : page.Title;

        /// <summary>
        /// Marks every page platform-enabled so its alerts are sent, and sends Disappearing and
        /// Appearing as the pages on screen change.
        /// </summary>
        void Sync()
        {
            // The pass is repeated because Appearing handlers can push or change pages. It stops
            // when a pass finds no change, and after ten passes at most. Pages that disappear get
            // their events innermost first, because the visible list runs from outer pages to
            // inner ones, and pages that appear get theirs outermost first.
            for (var i = 0; i < 10 && app?.MainPage != null; i++)
            {
                Enable(app.MainPage);
                foreach (var modal in app.MainPage.Navigation.ModalStack)
                    Enable(modal);
                var visible = new List<Page>();
                Visible(app.MainPage.Navigation.ModalStack.LastOrDefault() ?? app.MainPage, visible);
                var gone = shown.Where(x => !visible.Contains(x)).Reverse().ToList();
                var come = visible.Where(x => !shown.Contains(x)).ToList();
                shown = visible;
                if (gone.Count == 0 && come.Count == 0)
                    return;
                gone.ForEach(x => x.SendDisappearing());
                come.ForEach(x => x.SendAppearing());
            }
        }

        static void Enable(Page page)
        {
            // This recurses through the logical child pages, so tab pages and pages deeper in a
            // navigation stack are enabled too.
            if (!((IVisualElementController)page).IsPlatformEnabled)
                ((IVisualElementController)page).IsPlatformEnabled = true;
            foreach (var child in ((IElementController)page).LogicalChildren.OfType<Page>())
                Enable(child);
        }

        /// <summary>
        /// A master-detail page counts both its master and its detail as visible, while a
        /// navigation page counts only its current page.
        /// </summary>
        static void Visible(Page page, List<Page> list)
        {
            list.Add(page);
            if (page is NavigationPage navigation && navigation.CurrentPage != null)
                Visible(navigation.CurrentPage, list);
            if (page is MasterDetailPage master)
            {
                Visible(master.Master, list);
                Visible(master.Detail, list);
            }
        }

        /// <summary>
        /// The listing is the title first, then one line for each visible entry that has a line,
        /// then the lines of any open alerts.
        /// </summary>
        List<string> Show()
        {
            var top = Top();
            var lines = new List<string> { "title: " + Title(top) };
            lines.AddRange(Screen().Where(x => x.Line != null).Select(x => x.Line));
            lock (dialogs)
                lines.AddRange(dialogs.Select(x => x.Value));
            return lines;
        }

        /// <summary>
        /// What the top page shows, then the menu of the master page it is the detail of.
        /// </summary>
        List<Seen> Screen()
        {
            var list = new List<Seen>();
            var top = Top();
            Walk(top, list, new Dictionary<Element, string>(), null);
            // The walk goes up through the top page's parents. If one of them is a master-detail
            // page whose master is a HomeMaster, that master's menu rows are added, so the menu
            // can be tapped while a detail page is shown.
            for (Element e = top; e != null; e = e.Parent)
                if (e is MasterDetailPage master && master.Master is HomeMaster menu)
                    list.AddRange(Rows(menu.ListView, "menu"));
            return list;
        }

        /// <summary>
        /// This is a depth-first walk that skips hidden elements along with everything inside them.
        /// A tap gesture on a container passes down to its children unless a nearer gesture
        /// replaces it, so a tap on a child runs the container's gesture.
        /// </summary>
        void Walk(Element element, List<Seen> list, Dictionary<Element, string> names, Action tap)
        {
            if (element == null || element is VisualElement visual && !visual.IsVisible)
                return;
            // For elements from outside the Forms assembly, such as the app's pages and views,
            // every field that holds an element gives that element a name, the field's name, so
            // x:Name fields become names. The first name recorded for an element is kept.
            if (element.GetType().Assembly != typeof(Element).Assembly)
                foreach (var field in element.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
                    if (field.GetValue(element) is Element named && !names.ContainsKey(named))
                        names[named] = field.Name;
            names.TryGetValue(element, out var name);
            var view = element as View;
            var gesture = view?.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault();
            if (gesture != null)
                tap = () => gesture.SendTapped(view);
            var seen = new Seen { Element = element, Name = name, Tap = tap };
            // Custom views are checked first, so a view from a library is described by Custom and
            // not by the generic cases below.
            if (Custom(seen, list))
                return;
            // A ListView lists its header, then its rows, then its footer. Layouts and pages are
            // walked through their children. Any other element is left out.
            if (Describe(seen))
                list.Add(seen);
            else if (element is ListView listView)
            {
                list.Add(seen);
                if (listView.Header is View header)
                    Walk(header, list, names, null);
                list.AddRange(Rows(listView, "row"));
                if (listView.Footer is View footer)
                    Walk(footer, list, names, null);
            }
            else if (element is Layout || element is Page)
                foreach (var child in ((IElementController)element).LogicalChildren)
                    Walk(child, list, names, tap);
        }

        /// <summary>
        /// This returns true for the leaf kinds it knows and fills in their display line, text or
        /// names. For a button, the click replaces any tap inherited from a container.
        /// </summary>
        static bool Describe(Seen seen)
        {
            switch (seen.Element)
            {
                case Button button:
                    seen.Text = button.Text;
                    seen.Line = $"button: {button.Text}" + (button.IsEnabled ? "" : " (disabled)");
                    seen.Tap = ((IButtonController)button).SendClicked;
                    return true;
                case Label label:
                    seen.Text = label.Text ?? label.FormattedText?.ToString();
                    // A label that carries an inherited tap is listed as "link". An empty label
                    // gets no line but stays in the list.
                    seen.Line = string.IsNullOrEmpty(seen.Text) ? null : (seen.Tap == null ? "label: " : "link: ") + seen.Text;
                    return true;
                case Entry entry:
                    seen.Alias = entry.Placeholder;
                    // An entry without an x:Name is found by its placeholder.
                    seen.Name = seen.Name ?? entry.Placeholder;
                    seen.Line = $"entry {seen.Name}: {entry.Text}";
                    return true;
                case SearchBar search:
                    seen.Alias = search.Placeholder;
                    seen.Name = seen.Name ?? search.Placeholder;
                    seen.Line = $"search {seen.Name}: {search.Text}";
                    return true;
                case Picker picker:
                    seen.Alias = seen.Name;
                    seen.Name = string.IsNullOrEmpty(picker.Title) ? seen.Name : picker.Title;
                    // For example, items A and B with index 1 selected, under the title Size, give
                    // "picker Size: B [A, B]".
                    seen.Line = $"picker {seen.Name}: {(picker.SelectedIndex < 0 ? "" : picker.Items[picker.SelectedIndex])} [{string.Join(", ", picker.Items)}]";
                    return true;
                case DatePicker date:
                    seen.Line = $"date {seen.Name}: {date.Date:dd/MM/yyyy}";
                    return true;
                case TimePicker time:
                    seen.Line = $"time {seen.Name}: {time.Time:hh\\:mm}";
                    return true;
            }
            return false;
        }

        /// <summary>
        /// A line for each row of the list, with its labels and buttons; a tap on it taps the row.
        /// </summary>
        IEnumerable<Seen> Rows(ListView list, string kind)
        {
            var rows = new List<Seen>();
            var items = list.TemplatedItems;
            for (var i = 0; i < items.Count; i++)
            {
                // The loop variable is copied because the closure below would otherwise see the
                // shared i, which equals items.Count once the loop has ended.
                var index = i;
                var cell = items[i];
                var row = new Seen { Element = cell, Tap = () => list.NotifyRowTapped(index, cell) };
                if (cell is TextCell text)
                    row.Inside.AddRange(new[] { text.Text, text.Detail }.Where(x => !string.IsNullOrEmpty(x)).Select(x => new Seen { Text = x, Line = "label: " + x }));
                else if (cell is ViewCell viewCell)
                    Walk(viewCell.View, row.Inside, new Dictionary<Element, string>(), null);
                var buttons = row.Inside.Where(x => x.Element is Button).Select(x => x.Text).ToList();
                // For example, labels "Order 5" and "Open" with a button "Delete" give "row: Order
                // 5 | Open [Delete]". Buttons are left out of the row's text, so the row is
                // matched by its labels only.
                row.Text = string.Join(" | ", row.Inside.Where(x => x.Line != null && !(x.Element is Button)).Select(x => x.Text));
                row.Line = $"{kind}: {row.Text}" + (buttons.Count > 0 ? $" [{string.Join(", ", buttons)}]" : "");
                rows.Add(row);
            }
            return rows;
        }
    }
}
