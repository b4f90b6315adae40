/*
 * Drives the app from a text script of commands, printing what a user would see. Run installs the
 * host loop and launches the main activity. Then, for each command line, it echoes the line,
 * executes it, lets pending work settle through Idle and prints the visible screen. Commands go
 * through Execute to Touch, Draw, Back or the entry lookups. All of these find controls by walking
 * Roots (open popups, then the top page's title view, toolbar items and page) with Walk, which
 * skips hidden subtrees. Names and Describe draw on the same properties (style id, automation id,
 * text, placeholder, image file), so what Print shows mostly matches what a command can name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Syncfusion.ListView.XForms;
using Syncfusion.SfPicker.XForms;
using Questionnaire.Core.CustomControls;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.PopupLayout;
using Syncfusion.SfPdfViewer.XForms;

namespace Example
{
    // Plays the phone: launches MainActivity as Android would, prints the screen after every command and turns
    // typed commands into the user's touches.
    public sealed class ConsoleHost
    {
        /// <summary>
        /// The writer for echoes, screen prints and "??" diagnostics; Run also routes Console.Error
        /// to it.
        /// </summary>
        readonly TextWriter _out;

        public ConsoleHost(TextWriter output)
        {
            _out = output;
        }

        /// <summary>
        /// Reads one command per line until end of input or "quit"; blank lines and lines starting
        /// with "//" are skipped without an echo, so scripts can carry comments.
        /// </summary>
        public void Run(TextReader commands)
        {
            // App error output lands in the same transcript, in order with the screen prints.
            Console.SetError(_out);
            HostLoop.Install();
            // Added before launch so the busy check is in place from the very first Idle onward.
            HostLoop.BusyChecks.Add(() => Couchbase.Lite.Support.Droid.Busy);
            // Start-up runs inside Safely, so a failure during launch is printed and the script
            // still runs against whatever screen exists.
            Safely(() => Android.App.ActivityHost.LaunchMainActivity(typeof(questionnaire.Droid.MainActivity).Assembly));
            Idle();
            Print();
            string line;
            while ((line = commands.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("//"))
                {
                    continue;
                }

                // Echoed before executing, so any "??" or ERROR line in the transcript follows the
                // command that caused it.
                _out.WriteLine("> " + line);
                if (line == "quit")
                {
                    break;
                }

                // Each command runs, then the loop settles, then the screen prints, so every
                // printout shows the state after HostLoop has gone idle.
                Safely(() => Execute(line));
                Idle();
                Print();
            }

            _out.Flush();
        }

        /// <summary>
        /// Prints one level in: a wrapped exception reports its InnerException's message, any other
        /// its own message; no stack is shown, and the caller carries on.
        /// </summary>
        void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                _out.WriteLine("ERROR: " + (ex.InnerException ?? ex).Message);
            }
        }

        /// <summary>
        /// Runs HostLoop until idle, then writes out each message UserDialogs has collected, so
        /// they appear just above the screen print that follows.
        /// </summary>
        void Idle()
        {
            HostLoop.RunUntilIdle();
            foreach (var message in UserDialogs.TakeMessages())
            {
                _out.WriteLine(message);
            }
        }

        /// <summary>
        /// The first word is the command and everything after the first space is its argument.
        /// "show" does nothing, since Run reprints the screen anyway, and "wait" passes 1500 to
        /// RunUntilIdle so that work still pending can run.
        /// </summary>
        void Execute(string line)
        {
            var parts = line.Split(new[] { ' ' }, 2);
            var rest = parts.Length > 1 ? parts[1] : "";
            switch (parts[0])
            {
                case "show":
                    return;
                case "wait":
                    HostLoop.RunUntilIdle(1500);
                    return;
                case "answer":
                    // The pending dialog decides whether the text matches one of its options; with
                    // no dialog, or one that refuses the text, the host reports it.
                    if (UserDialogs.Pending == null || !UserDialogs.Pending.Answer(rest))
                    {
                        _out.WriteLine("?? no dialog takes " + rest);
                    }

                    return;
                case "back":
                    Back();
                    return;
                case "type":
                    // The entry's name may have spaces (a label): the shortest leading words that name an entry.
                    var typed = rest.Split(new[] { ' ' }, 2);
                    // A first word containing '#' addresses an entry inside a list item (LIST#N or
                    // LIST#N/K) and goes to FindItemInput; otherwise the first word is tried as an
                    // entry name.
                    var input = typed[0].Contains('#') ? FindItemInput(typed[0]) : FindInput(typed[0]);
                    // Runs only if the first try failed, e.g. "type First name Ann": "First" finds
                    // nothing, then "First name" is tried with the text "Ann"; the first prefix
                    // that finds an entry wins.
                    for (var space = rest.IndexOf(' '); input == null && space >= 0; space = rest.IndexOf(' ', space + 1))
                    {
                        typed = new[] { rest.Substring(0, space), rest.Substring(space + 1) };
                        input = FindInput(typed[0]);
                    }

                    if (input == null)
                    {
                        _out.WriteLine("?? no entry " + rest.Split(' ')[0] + " on screen");
                        return;
                    }

                    // Disabled prints its own diagnostic, so the command just stops here.
                    if (Disabled(input))
                    {
                        return;
                    }

                    // A picker gets the text split on spaces, e.g. "type Time 10 30" passes ["10",
                    // "30"]; an empty text gives a single empty part.
                    if (input is SfPicker picker)
                    {
                        if (!picker.Select((typed.Length > 1 ? typed[1] : "").Split(' ')))
                        {
                            _out.WriteLine("?? " + typed[0] + " has no entry " + (typed.Length > 1 ? typed[1] : ""));
                        }

                        return;
                    }

                    // A combo box selects by its display text. Past this block the match can only
                    // be an InputView, since both lookups return only InputView, SfComboBox or
                    // SfPicker, so the cast holds; with no text given, an empty string is sent.
                    if (input is SfComboBox combo)
                    {
                        if (!combo.SelectText(typed.Length > 1 ? typed[1] : ""))
                        {
                            _out.WriteLine("?? " + typed[0] + " has no entry " + (typed.Length > 1 ? typed[1] : ""));
                        }

                        return;
                    }

                    ((InputView)input).SendTextInput(typed.Length > 1 ? typed[1] : "");
                    return;
                case "draw":
                    Draw(rest);
                    return;
                case "tap":
                case "hold":
                case "swipe":
                    // All three gestures share Touch, which tells them apart by the command word.
                    Touch(parts[0], rest);
                    return;
                default:
                    _out.WriteLine("?? unknown command " + parts[0]);
                    return;
            }
        }

        // `draw TARGET x1,y1 x2,y2 ...`: one finger pressed at the first point, moved through the others and released
        // at the last, reported by the touch effect on TARGET or on the nearest element above it that has one.
        void Draw(string rest)
        {
            // Needs a target and at least two points; with fewer words element stays null and the
            // usage message is printed.
            var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var element = words.Length > 2 ? Find(words[0]) : null;
            // A PDF viewer takes all the points as one ink stroke; a refusal from SendInk is
            // reported as the viewer not being in Ink mode.
            if (element is SfPdfViewer viewer)
            {
                if (!viewer.SendInk(words.Skip(1).Select(ParsePoint).ToList()))
                {
                    _out.WriteLine("?? the viewer draws in Ink mode only");
                }

                return;
            }

            // Climbs from the named element to the nearest ancestor carrying a TouchEffect, so
            // naming the canvas inside a touch-enabled grid still works.
            while (element != null && !element.Effects.OfType<Questionnaire.Core.TouchTracking.TouchEffect>().Any())
            {
                element = element.Parent;
            }

            if (element == null)
            {
                _out.WriteLine("?? nothing to draw on: draw TARGET x1,y1 x2,y2 ...");
                return;
            }

            var effect = element.Effects.OfType<Questionnaire.Core.TouchTracking.TouchEffect>().First();
            // Sends one event per point plus one more: for "draw Pad 0,0 5,5 9,9" (4 words) it
            // sends Pressed at 0,0, Moved at 5,5, Moved at 9,9, then Released at 9,9 again,
            // because the index is clamped to the last word.
            for (int i = 1; i <= words.Length; i++)
            {
                var type = i == 1 ? Questionnaire.Core.TouchTracking.TouchActionType.Pressed
                    : i == words.Length ? Questionnaire.Core.TouchTracking.TouchActionType.Released : Questionnaire.Core.TouchTracking.TouchActionType.Moved;
                var location = ParsePoint(words[Math.Min(i, words.Length - 1)]);
                // The final argument is true for every step except the release.
                effect.OnTouchAction(element, new Questionnaire.Core.TouchTracking.TouchActionEventArgs(1, type, location, type != Questionnaire.Core.TouchTracking.TouchActionType.Released));
                // Settles the loop after each step so work started by one event finishes before
                // the next event arrives.
                HostLoop.RunUntilIdle();
            }
        }

        /// <summary>
        /// Parses "x,y" with the invariant culture, so "12.5,3" reads the same in any locale; a
        /// missing comma or a non-number throws, which Safely reports.
        /// </summary>
        static Point ParsePoint(string xy)
        {
            var parts = xy.Split(',');
            return new Point(double.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Mimics the back key: an open modal is popped first. Otherwise the top page gets
        /// SendBackButtonPressed, and only if it returns false and the root NavigationPage holds
        /// more than one page is the top page popped. Neither pop is awaited; Run's Idle follows.
        /// </summary>
        void Back()
        {
            var app = Application.Current;
            if (app.ModalStack.Count > 0)
            {
                app.MainPage.Navigation.PopModalAsync();
                return;
            }

            var page = TopPage();
            if (!page.SendBackButtonPressed() && app.MainPage is NavigationPage navigation && navigation.Stack.Count > 1)
            {
                navigation.PopAsync();
            }
        }

        /// <summary>
        /// Targets are LIST#N for item N (1-based), LIST#N/NAME for a named control inside that
        /// item, "VIEWER x,y" for a PDF tap, or anything Find accepts. A swipe uses only the first
        /// word as target and goes right only when the second word is "right", otherwise left.
        /// </summary>
        void Touch(string kind, string rest)
        {
            var target = rest;
            var direction = SwipeDirection.Left;
            if (kind == "swipe")
            {
                var words = rest.Split(' ');
                target = words[0];
                direction = words.Length > 1 && words[1] == "right" ? SwipeDirection.Right : SwipeDirection.Left;
            }

            var hash = target.IndexOf('#');
            if (hash >= 0)
            {
                var slash = target.IndexOf('/', hash);
                // An empty list name ("#2") matches the first list on screen, since FindList
                // accepts any list for an empty name.
                var list = FindList(target.Substring(0, hash));
                // N is 1-based in commands and 0-based here: "#3/Delete" gives index 2 and inner
                // name "Delete"; a non-numeric N throws.
                var index = int.Parse(slash < 0 ? target.Substring(hash + 1) : target.Substring(hash + 1, slash - hash - 1)) - 1;
                if (list == null)
                {
                    _out.WriteLine("?? no list on screen");
                    return;
                }

                if (slash >= 0)
                {
                    // Searches only inside that item's view, which is the swipe view while that
                    // item is swiped open.
                    var inner = FindIn(ItemViews(list, index), target.Substring(slash + 1));
                    if (inner == null || !Tap(inner))
                    {
                        _out.WriteLine("?? no " + target + " on screen");
                    }

                    return;
                }

                // Hold and swipe exist only for SfListView; a plain ListView treats every kind as
                // a tap.
                if (list is SfListView sf)
                {
                    if (kind == "hold")
                    {
                        sf.RaiseItemHolding(index);
                    }
                    else if (kind == "swipe")
                    {
                        sf.Swipe(index, direction);
                    }
                    else
                    {
                        sf.RaiseItemTapped(index);
                    }
                }
                else
                {
                    ((ListView)list).RaiseItemTapped(index);
                }

                return;
            }

            var at = target.LastIndexOf(' ');
            // A last word after a space is read as a point only for taps, and only when the words
            // before it name a PDF viewer: "tap Doc 100,200" taps the current page at (100, 200).
            // Otherwise the whole string, spaces included, is a name.
            if (kind == "tap" && at > 0 && Find(target.Substring(0, at)) is SfPdfViewer pdf)
            {
                pdf.SendTapped(pdf.PageNumber, ParsePoint(target.Substring(at + 1)));
                return;
            }

            var element = Find(target);
            if (element == null || !Tap(element))
            {
                _out.WriteLine("?? no " + target + " on screen");
            }
        }

        // A touch or typed text on a disabled control does nothing, as on the phone; the host says so.
        bool Disabled(Element element)
        {
            // Only VisualElements can be disabled; a MenuItem or a Cell always passes.
            if (element is VisualElement visual && !visual.IsEnabled)
            {
                _out.WriteLine("?? " + (Describe(element) ?? element.GetType().Name) + " is disabled");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when the touch was delivered, or swallowed by a disabled control, and false
        /// only when neither the element nor any ancestor takes taps. Known controls act directly;
        /// otherwise the nearest element up the parent chain with a TapGestureRecognizer fires all
        /// of them, or the nearest enclosing cell raises ItemTapped at its position among the
        /// realized cells.
        /// </summary>
        bool Tap(Element element)
        {
            // Tapping the label just before a switch toggles it.
            if (element is Label label && label.Parent is Layout<View> layout && layout.Children.SkipWhile(c => c != label).Skip(1).FirstOrDefault() is Switch next)
            {
                element = next;
            }

            if (Disabled(element))
            {
                return true;
            }

            switch (element)
            {
                case Button button:
                    button.SendClicked();
                    return true;
                case ImageButton imageButton:
                    imageButton.SendClicked();
                    return true;
                case MenuItem item:
                    item.Activate();
                    return true;
                case Switch toggle:
                    // Flips the property directly; a change to IsToggled raises the Switch's
                    // Toggled event and updates bindings as a real touch would.
                    toggle.IsToggled = !toggle.IsToggled;
                    return true;
                case SfPicker picker:
                    // Tapping a picker presses its OK, confirming whatever "type" selected.
                    picker.PressOk();
                    return true;
                case SfCheckBox checkbox:
                    checkbox.SendTapped();
                    return true;
            }

            for (var e = element; e != null; e = e.Parent)
            {
                if (e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    if (Disabled(view))
                    {
                        return true;
                    }

                    // Copied first so a handler that changes the recognizers does not disturb the
                    // loop.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    {
                        tap.SendTapped(view);
                    }

                    return true;
                }

                if (e is Cell && e.Parent is View list)
                {
                    // The position counts only realized cells, matching the #N numbering Print
                    // shows.
                    var index = Cells(list).ToList().IndexOf((Cell)e);
                    if (list is SfListView sf)
                    {
                        sf.RaiseItemTapped(index);
                    }
                    else
                    {
                        ((ListView)list).RaiseItemTapped(index);
                    }

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The top modal if any, else the current page of a NavigationPage root, else the root page
        /// itself.
        /// </summary>
        static Page TopPage()
        {
            var app = Application.Current;
            if (app.ModalStack.Count > 0)
            {
                return app.ModalStack.Last();
            }

            return app.MainPage is NavigationPage navigation ? navigation.CurrentPage : app.MainPage;
        }

        /// <summary>
        /// Popups come first, so a name in an open popup wins over the same name on the page
        /// beneath; the title view and toolbar items are yielded separately from the page.
        /// </summary>
        IEnumerable<Element> Roots()
        {
            foreach (var popup in SfPopupLayout.OpenPopups.ToList())
            {
                yield return popup.PopupView;
            }

            var page = TopPage();
            if (page == null)
            {
                yield break;
            }

            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                yield return titleView;
            }

            foreach (var item in page.ToolbarItems)
            {
                yield return item;
            }

            yield return page;
        }

        /// <summary>
        /// Depth first, parent before children; a hidden element hides its whole subtree. Children
        /// are copied before iteration.
        /// </summary>
        static IEnumerable<Element> Walk(Element element)
        {
            if (element == null || (element is VisualElement visual && !visual.IsVisible))
            {
                yield break;
            }

            yield return element;
            foreach (var child in element.LogicalChildren.ToList())
            {
                foreach (var e in Walk(child))
                {
                    yield return e;
                }
            }
        }

        Element Find(string target)
        {
            // "NAME@K": the K-th element on screen named NAME (a grid's cells repeat their names).
            var at = target.LastIndexOf('@');
            // "Answer@3" returns the third visible element whose names include "Answer", counted
            // across roots in Roots order. K of 0 or less acts like 1 because Skip ignores
            // non-positive counts, and a non-numeric suffix falls through to an exact name that
            // includes the '@'.
            if (at > 0 && int.TryParse(target.Substring(at + 1), out var k))
            {
                return Roots().SelectMany(root => Walk(root).Where(e => Names(e).Contains(target.Substring(0, at)))).Skip(k - 1).FirstOrDefault();
            }

            return Roots().Select(root => FindIn(root, target)).FirstOrDefault(e => e != null);
        }

        static Element FindIn(Element root, string target)
        {
            return Walk(root).FirstOrDefault(e => Names(e).Contains(target));
        }

        /// <summary>
        /// Yields null for unset properties such as a missing StyleId; targets are never null, so
        /// these never match. A checkbox with TabIndex 0 also answers to "checkbox1".
        /// </summary>
        static IEnumerable<string> Names(Element e)
        {
            yield return e.StyleId;
            yield return e.AutomationId;
            switch (e)
            {
                case Button button:
                    yield return button.Text;
                    yield return SourceName(button.ImageSource);
                    break;
                case Label label:
                    yield return LabelText(label);
                    break;
                case InputView input:
                    yield return input.Placeholder;
                    break;
                case MenuItem item:
                    yield return item.Text;
                    break;
                case ImageButton imageButton:
                    yield return SourceName(imageButton.Source);
                    break;
                case Switch _:
                    yield return "switch";
                    break;
                case SfCheckBox checkbox:
                    yield return "checkbox";
                    yield return "checkbox" + (checkbox.TabIndex + 1);
                    break;
            }
        }

        // An entry (or drop-down) by its own name, or the first one after the label that names it.
        View FindInput(string target)
        {
            // Within each root, the first input, combo box or picker matching by name or type name
            // wins. Once a Label whose trimmed text equals the target has been passed in walk
            // order, the next input of any name is taken. found restarts for each root, so a label
            // in a popup never picks an entry on the page.
            foreach (var root in Roots())
            {
                var found = false;
                foreach (var e in Walk(root))
                {
                    if ((e is InputView || e is SfComboBox || e is SfPicker) && (found || Names(e).Contains(target) || e.GetType().Name == target))
                    {
                        return (View)e;
                    }

                    // Set after the input check, so a label never selects an input that comes
                    // before it.
                    found |= e is Label && Names(e).Any(n => n?.Trim() == target);
                }
            }

            return null;
        }

        // The entry (or the K-th one) inside list item N: "#N" or "#N/K".
        View FindItemInput(string target)
        {
            // "Items#2/3" means list Items, item index 1, and the third InputView or combo box
            // inside it; pickers are not counted. Without "/" the first is taken, and a missing
            // list, missing item or too few inputs give null.
            var hash = target.IndexOf('#');
            var parts = target.Substring(hash + 1).Split('/');
            var list = FindList(target.Substring(0, hash));
            var item = list == null ? null : ItemViews(list, int.Parse(parts[0]) - 1);
            var inputs = item == null ? new List<View>() : Walk(item).Where(e => e is InputView || e is SfComboBox).Cast<View>().ToList();
            var k = parts.Length > 1 ? int.Parse(parts[1]) - 1 : 0;
            return k < inputs.Count ? inputs[k] : null;
        }

        View FindList(string name)
        {
            // An empty name takes the first list in any root; otherwise the first list answering
            // to the name.
            return Roots().SelectMany(Walk).OfType<View>()
                .FirstOrDefault(v => (v is SfListView || v is ListView) && (name.Length == 0 || Names(v).Contains(name)));
        }

        static IEnumerable<Cell> Cells(View list)
        {
            // Only realized cells count, so an item that has no cell cannot be numbered, printed
            // or tapped.
            return list is SfListView sf ? sf.RealizedCells : ((ListView)list).RealizedCells;
        }

        static Element ItemViews(View list, int index)
        {
            // While this index is the swiped item, the swipe view stands in for the cell, so
            // commands reach the revealed swipe controls.
            if (list is SfListView sf && sf.SwipeView != null && sf.DisplayItems.ToList().IndexOf(sf.SwipedItem) == index)
            {
                return sf.SwipeView;
            }

            return Cells(list).ElementAtOrDefault(index);
        }

        /// <summary>
        /// Prints a "== title ==" heading (the page type name when the title is empty), then the
        /// title view and a separator, toolbar items in brackets, the page tree, each open popup,
        /// the loading text and any pending dialog with its options joined by '/'.
        /// </summary>
        void Print()
        {
            var page = TopPage();
            if (page == null)
            {
                _out.WriteLine("== (no page) ==");
                return;
            }

            _out.WriteLine("== " + (string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title) + " ==");
            var titleView = NavigationPage.GetTitleView(page);
            if (titleView != null)
            {
                PrintTree(titleView, 1);
                _out.WriteLine("  ----");
            }

            foreach (var item in page.ToolbarItems)
            {
                _out.WriteLine("  [" + item.Text + "]");
            }

            PrintTree(page, 0);
            foreach (var popup in SfPopupLayout.OpenPopups.ToList())
            {
                _out.WriteLine("-- popup" + (popup.PopupView.ShowHeader ? ": " + popup.PopupView.HeaderTitle : "") + " --");
                PrintTree(popup.PopupView, 1);
            }

            if (UserDialogs.LoadingText != null)
            {
                _out.WriteLine("LOADING: " + UserDialogs.LoadingText);
            }

            var dialog = UserDialogs.Pending;
            if (dialog != null)
            {
                _out.WriteLine("DIALOG " + dialog.Kind + ": " + dialog.Title + ": " + dialog.Message + " [" + string.Join("/", dialog.Options) + "]");
            }
        }

        void PrintTree(Element element, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }

            // An element with no description is not printed, and its children stay at this depth
            // (see the recursion below).
            var text = Describe(element);
            if (text != null)
            {
                _out.WriteLine(new string(' ', depth * 2) + text);
            }

            // A list prints one line per realized cell as "#N" (1-based, as Touch numbers them)
            // with its described texts joined by " | ", plus a "swiped:" line for an item whose
            // swipe view is open; it does not recurse further.
            if (element is SfListView || element is ListView)
            {
                var list = (View)element;
                var cells = Cells(list).ToList();
                for (int i = 0; i < cells.Count; i++)
                {
                    var texts = Walk(cells[i]).Select(Describe).Where(t => t != null).ToList();
                    _out.WriteLine(new string(' ', depth * 2 + 2) + "#" + (i + 1) + " " + string.Join(" | ", texts));
                    var swipe = ItemViews(list, i);
                    if (swipe != cells[i])
                    {
                        _out.WriteLine(new string(' ', depth * 2 + 4) + "swiped: " + string.Join(" | ", Walk(swipe).Select(Describe).Where(t => t != null)));
                    }
                }

                return;
            }

            foreach (var child in element.LogicalChildren.ToList())
            {
                PrintTree(child, text == null ? depth : depth + 1);
            }
        }

        /// <summary>
        /// Returns the one-line text for an element, or null for elements the printout skips, such
        /// as layouts.
        /// </summary>
        static string Describe(Element element)
        {
            switch (element)
            {
                case Label label:
                    var text = LabelText(label);
                    return string.IsNullOrEmpty(text) ? null : "Label: " + text;
                case Entry entry:
                    // Asterisks replace a password only when it is non-empty, so an empty password
                    // field still reads as empty.
                    return "Entry " + (entry.StyleId ?? entry.AutomationId ?? entry.Placeholder) + ": " + (entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "******" : entry.Text);
                case Editor editor:
                    return "Editor " + (editor.StyleId ?? editor.AutomationId ?? editor.Placeholder) + ": " + editor.Text;
                case Button button:
                    // A button inside a BindableButtonGroup is marked "*" when it sits at the
                    // group's SelectedIndex.
                    var chosen = button.Parent is BindableButtonGroup group && group.Children.IndexOf(button) == group.SelectedIndex ? "*" : "";
                    return "[" + chosen + (string.IsNullOrEmpty(button.Text) && button.ImageSource != null ? SourceName(button.ImageSource) : button.Text) + "]";
                case SfCheckBox checkbox:
                    return checkbox.IsChecked == true ? "[x]" : "[ ]";
                case ImageButton imageButton:
                    return "[ImageButton " + (imageButton.AutomationId ?? SourceName(imageButton.Source)) + "]";
                case Switch toggle:
                    return toggle.IsToggled ? "[x]" : "[ ]";
                case SfPicker picker:
                    // A multi-part selection is joined with spaces, the same form "type" splits; "
                    // [OK]" shows while the picker is open.
                    return "Picker " + picker.StyleId + ": " + (picker.SelectedItem is System.Collections.IEnumerable parts ? string.Join(" ", parts.Cast<object>()) : picker.SelectedItem) + (picker.IsOpen ? " [OK]" : "");
                case SfComboBox combo:
                    return "ComboBox " + (combo.StyleId ?? combo.AutomationId) + ": " + combo.Text + " [" + string.Join("/", combo.DisplayTexts) + "]";
                case SfListView sf when sf.ScrolledToItem != null:
                    // The scrolled-to position is shown 1-based, like the "#N" item numbers.
                    return "List " + (element.StyleId ?? "") + " (at #" + (sf.DisplayItems.ToList().IndexOf(sf.ScrolledToItem) + 1) + ")";
                case SfListView _:
                case ListView _:
                    return "List " + (element.StyleId ?? "");
                case SkiaSharp.Views.Forms.SKCanvasView canvas:
                    return "Canvas " + canvas.StyleId;
                case Image _:
                    return "Image";
                case SfPdfViewer viewer:
                    return "PDF " + viewer.StyleId + ": page " + viewer.PageNumber + " of " + viewer.PageCount + " (" + viewer.AnnotationMode + ")";
            }

            return null;
        }

        static string LabelText(Label label)
        {
            // Formatted text is the concatenation of all its spans, so a label in several styles
            // still matches as one string.
            return label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;
        }

        static string SourceName(ImageSource source)
        {
            // Only file sources have a name; any other source gives null, so that image cannot
            // serve as a target.
            return source is FileImageSource file ? file.File : null;
        }
    }
}
