// The phone's screen as text: draws the current page (top modal page, else the shell's current
// page) as numbered lines, and does on element N what a finger does on the phone. Dialogs
// (DisplayAlert/ActionSheet/Prompt) are drawn on top and answered the same way.
using System.Collections;
using System.Reflection;
using System.Text;
using Cyritia.Main.Mobile.Driver.Touch;
using Microsoft.Maui.Controls.Internals;

namespace DriverHost;

// One numbered thing on the screen: a view, a list item (with the view drawn from its template),
// a swipe or toolbar item, or a dialog button.
sealed record Target(object Thing, Element Owner = null, object Item = null, Action OnTap = null);

static class Screen
{
	/// <summary>
	/// A fixed phone-sized screen in device-independent units; every page is measured and arranged
	/// against it, whatever size a real device would report.
	/// </summary>
	public const double Width = 411, Height = 914;
	public static readonly List<Target> Targets = new();
	public static readonly List<Dialog> Dialogs = new();
	static readonly Dictionary<(object, object), Element> _itemViews = new(new PairComparer());
	static StringBuilder _out;

	public static Page CurrentPage
	{
		get
		{
			var window = Application.Current?.Windows.FirstOrDefault();
			return window?.Navigation.ModalStack.LastOrDefault() ?? (window?.Page is Shell shell ? ShellPage(shell) : window?.Page);
		}
	}

	// The shell's current page; its content is made as the platform's shell renderer makes it.
	public static Page ShellPage(Shell shell) =>
		shell.CurrentPage ?? (shell.CurrentItem?.CurrentItem?.CurrentItem as IShellContentController)?.GetOrCreateContent();

	// The tabs' badges as the Android shell renderer draws them, from the app's ShellTabbarBadgeManager.
	static readonly Dictionary<int, int> _badges = new();

	public static void Badges(Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers.ShellTabbarBadgeManager manager) =>
		manager.BadgeCountChanged += (_, b) => { lock (_badges) _badges[b.index] = b.count; };

	static string Badge(int index)
	{
		lock (_badges) return _badges.GetValueOrDefault(index) is > 0 and var n ? $" ({n})" : "";
	}

	public static string Render()
	{
		Targets.Clear();
		_out = new StringBuilder();
		if (Dialogs.Count > 0)
		{
			var d = Dialogs[^1];
			Line(0, "=== dialog === " + d.Text);
			if (d.Prompt != null)
				Add(0, d, $"(entry) {d.Prompt.Placeholder}: {d.Typed}");
			foreach (var b in d.Buttons)
				Add(0, null, $"(button) {b.Label}", tap: b.Answer);
			return _out.ToString();
		}
		var page = CurrentPage;
		if (page == null) return "(no page)\n";
		page.IsPlatformEnabled = true;
		Layout(page);
		Line(0, $"=== {page.GetType().Name}{(string.IsNullOrEmpty(page.Title) ? "" : ": " + page.Title)} ===");
		if (page.Navigation.ModalStack.Count == 0 && Shell.Current?.CurrentItem is { } tabs && tabs.Items.Count > 1)
			Line(0, "tabs: " + string.Join(" | ", tabs.Items.Where(s => s.IsVisible).Select(s => (s == tabs.CurrentItem ? "*" : "") + (s.Title ?? s.Route) + Badge(tabs.Items.IndexOf(s)))));
		foreach (var item in page.ToolbarItems)
			Add(0, item, $"(toolbar) {item.Text}", tap: () => ((IMenuItemController)item).Activate());
		Walk(page, 0);
		return _out.ToString();
	}

	// Lays the page out on a phone-sized screen, as the platform's layout pass does, so views have
	// sizes (the signature pad needs one).
	static void Layout(Page page)
	{
		try
		{
			((IView)page).Measure(Width, Height);
			((IView)page).Arrange(new Rect(0, 0, Width, Height));
			Layout((IView)page);
		}
		catch (Exception) { }
	}

	static void Layout(IView view)
	{
		if (view is ICrossPlatformLayout layout)
		{
			layout.CrossPlatformMeasure(view.Frame.Width, view.Frame.Height);
			layout.CrossPlatformArrange(new Rect(Point.Zero, view.Frame.Size));
		}
		foreach (var child in ((IVisualTreeElement)view).GetVisualChildren().OfType<IView>())
			Layout(child);
	}

	static void Line(int depth, string text) => _out.Append(new string(' ', depth * 2)).Append(text).Append('\n');

	static void Add(int depth, object thing, string text, Element owner = null, object item = null, Action tap = null)
	{
		Targets.Add(new Target(thing, owner, item, tap));
		Line(depth, $"[{Targets.Count}] {text}");
	}

	static void Walk(Element e, int depth)
	{
		if (e == null || e is VisualElement { IsVisible: false })
			return;
		var off = e is VisualElement { IsEnabled: false } ? " (disabled)" : "";
		switch (e)
		{
			case Label l:
				var text = l.FormattedText != null ? string.Concat(l.FormattedText.Spans.Select(s => s.Text)) : l.Text;
				if (!string.IsNullOrWhiteSpace(text)) Add(depth, l, text.Trim());
				return;
			case Button b:
				Add(depth, b, $"(button) {b.Text}{off}");
				return;
			case ImageButton ib:
				Add(depth, ib, $"(image button) {ib.Source}{off}");
				return;
			case SearchBar sb:
				Add(depth, sb, $"(search) {sb.Placeholder}: {sb.Text}{off}");
				return;
			case Entry en:
				Add(depth, en, $"(entry) {en.Placeholder}: {(en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text)}{off}");
				return;
			case Editor ed:
				Add(depth, ed, $"(editor) {ed.Placeholder}: {ed.Text}{off}");
				return;
			case Picker p:
				var choices = Choices(p);
				Add(depth, p, $"(picker) {p.Title}: {(p.SelectedIndex >= 0 && p.SelectedIndex < choices.Count ? choices[p.SelectedIndex] : "")}  [{string.Join(" | ", choices)}]{off}");
				return;
			case Switch sw:
				Add(depth, sw, $"(switch) {(sw.IsToggled ? "on" : "off")}{off}");
				return;
			case Slider sl:
				Add(depth, sl, $"(slider) {sl.Value:0.##} [{sl.Minimum:0.##}..{sl.Maximum:0.##}]{off}");
				return;
			case CheckBox cb:
				Add(depth, cb, $"(checkbox) [{(cb.IsChecked ? "x" : " ")}]{off}");
				return;
			case RadioButton rb:
				Add(depth, rb, $"(radio) ({(rb.IsChecked ? "o" : " ")}) {rb.Content}{off}");
				return;
			case DatePicker dp:
				Add(depth, dp, $"(date) {dp.Date:yyyy-MM-dd}{off}");
				return;
			case BarcodeScanning.CameraView cam:
				if (cam.CameraEnabled) Add(depth, cam, "(camera: scan CODE)");
				return;
			case ListView lv:
				Items(lv, lv.ItemsSource, lv.IsGroupingEnabled, lv.ItemTemplate, lv.GroupHeaderTemplate, depth);
				return;
			case ItemsView iv:
				if (iv is StructuredItemsView { Header: View h }) Walk(h, depth);
				var grouped = iv is GroupableItemsView { IsGrouped: true } g;
				if (!Items(iv, iv.ItemsSource, grouped, iv.ItemTemplate, (iv as GroupableItemsView)?.GroupHeaderTemplate, depth))
				{
					if (iv.EmptyView is View ev) Walk(ev, depth);
					else if (iv.EmptyView is string es) Line(depth, es);
				}
				if (iv is StructuredItemsView { Footer: View f }) Walk(f, depth);
				return;
			case Cyritia.Main.Mobile.Driver.Renderers.CustomMap map:
				Line(depth, "(map)");
				foreach (var pin in map.CustomPins.ToList())
					Add(depth + 1, pin, MapPart.Describe(pin), tap: () => MapPart.Tap(map, pin));
				return;
			case RefreshView rv:
				Add(depth, rv, "(pull to refresh)", tap: () => rv.IsRefreshing = true);
				Walk(rv.Content, depth);
				return;
			case SwipeView sv:
				Walk(sv.Content, depth);
				// A swipe item is a SwipeItem (text) or a SwipeItemView (a view holding a label).
				foreach (var si in new[] { sv.LeftItems, sv.RightItems, sv.TopItems, sv.BottomItems }.SelectMany(x => x).OfType<Element>().Where(x => x is SwipeItem { IsVisible: true } or SwipeItemView { IsVisible: true }))
					Add(depth + 1, si, $"(swipe) {(si as SwipeItem)?.Text ?? ((IVisualTreeElement)si).GetVisualTreeDescendants().OfType<Label>().FirstOrDefault()?.Text}", tap: () => { ((Microsoft.Maui.ISwipeItem)si).OnInvoked(); sv.Close(); });
				return;
		}
		if (HasTouch(e))
			Add(depth, e, "(signature pad: draw N x,y x,y ...)");
		foreach (var child in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>())
			Walk(child, depth);
	}

	// The picker keeps its choices' display texts in Items, also when they come from ItemsSource.
	public static List<string> Choices(Picker p) => p.Items.ToList();

	// Items of a list drawn from their item templates, each numbered; a tap on one selects it.
	static bool Items(Element owner, IEnumerable source, bool grouped, DataTemplate template, DataTemplate headerTemplate, int depth)
	{
		if (source == null) return false;
		var any = false;
		foreach (var entry in source)
		{
			any = true;
			if (!grouped) { Item(owner, entry, template, depth); continue; }
			if (headerTemplate != null) WalkItem(owner, ("header", entry), entry, headerTemplate, depth);
			else Line(depth, $"-- {entry}");
			foreach (var item in (IEnumerable)entry)
				Item(owner, item, template, depth);
		}
		return any;
	}

	static void Item(Element owner, object item, DataTemplate template, int depth)
	{
		var selected = owner is SelectableItemsView s && (Equals(s.SelectedItem, item) || s.SelectedItems?.Contains(item) == true)
			|| owner is ListView l && Equals(l.SelectedItem, item);
		Add(depth, owner, $"(item{(selected ? ", selected" : "")})" + (template == null ? " " + item : ""), owner, item);
		if (template != null) WalkItem(owner, item, item, template, depth + 1);
	}

	static void WalkItem(Element owner, object key, object item, DataTemplate template, int depth)
	{
		if (!_itemViews.TryGetValue((owner, key), out var view))
		{
			if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, owner);
			view = template.CreateContent() as Element;
			if (view == null) return;
			view.Parent = owner;
			view.BindingContext = item;
			_itemViews[(owner, key)] = view;
		}
		switch (view)
		{
			case ViewCell vc: Walk(vc.View, depth); break;
			case TextCell tc: Line(depth, $"{tc.Text} {tc.Detail}"); break;
			default: Walk(view, depth); break;
		}
	}

	static bool HasTouch(Element e) => e is VisualElement ve && ve.Effects.OfType<TouchEffect>().Any();

	// ---- what a finger does ----

	public static void Tap(Target t)
	{
		if (t.OnTap != null) { t.OnTap(); return; }
		if (t.Item != null)
		{
			// A row: a tap gesture on the row's view wins, else the list selects, else what the row holds.
			var view = _itemViews.GetValueOrDefault((t.Owner, t.Item));
			var root = view is ViewCell vc ? vc.View : view;
			if (root != null && TapOne(root)) return;
			if (Select(t.Owner, t.Item)) return;
			if (root != null && Descendants(root).FirstOrDefault(TapOne) != null) return;
			Host.Say("(nothing happens)");
			return;
		}
		for (var e = t.Thing as Element; e != null; e = e.Parent)
		{
			if (e is VisualElement { IsEnabled: false }) { Host.Say("(disabled)"); return; }
			if (TapOne(e)) return;
			if (e is Cyritia.Main.Mobile.Driver.Controls.SuperLabel { InputTransparent: false } sl && Link(sl.Text) is { } uri)
			{
				Launcher.Default.OpenAsync(uri);
				return;
			}
			if (_itemViews.FirstOrDefault(p => p.Value == e) is { Value: not null } owned)
			{
				var (owner, key) = owned.Key;
				if (key is not (string, object) && Select((Element)owner, key)) return;
				break;
			}
		}
		Host.Say("(nothing happens)");
	}

	// The platform's text view makes web and e-mail addresses and phone numbers in a SuperLabel's
	// text into links (Android's autolink); a tap opens the first one.
	static Uri Link(string text)
	{
		if (string.IsNullOrEmpty(text)) return null;
		if (System.Text.RegularExpressions.Regex.Match(text, @"https?://\S+") is { Success: true } web) return new Uri(web.Value);
		if (System.Text.RegularExpressions.Regex.Match(text, @"[\w.+-]+@[\w-]+(\.[\w-]+)+") is { Success: true } mail) return new Uri("mailto:" + mail.Value);
		if (System.Text.RegularExpressions.Regex.Match(text, @"\+?\d[\d \-]{5,}\d") is { Success: true } phone) return new Uri("tel:" + phone.Value.Replace(" ", "").Replace("-", ""));
		return null;
	}

	// Breadth first: a tap on a row's background reaches the outermost view that takes taps.
	static IEnumerable<Element> Descendants(Element e)
	{
		var queue = new Queue<Element>([e]);
		while (queue.TryDequeue(out var next))
			foreach (var child in ((IVisualTreeElement)next).GetVisualChildren().OfType<Element>().Where(c => c is not VisualElement { IsVisible: false }))
			{
				yield return child;
				queue.Enqueue(child);
			}
	}

	// Does what a tap on this very element does; false when it takes no taps.
	static bool TapOne(Element e)
	{
		switch (e)
		{
			// A tap raises pressed, released and clicked one straight after another, with no time
			// between press and release as a finger would leave.
			case IButton b: b.Pressed(); b.Released(); b.Clicked(); return true;
			case CheckBox cb: cb.IsChecked = !cb.IsChecked; return true;
			case Switch sw: sw.IsToggled = !sw.IsToggled; return true;
			case RadioButton rb: rb.IsChecked = true; return true;
			// A finger on a text field focuses it (the keyboard opens); the text comes with type.
			case InputView iv: Focus(iv); return true;
			// A tap opens no list of choices here, unlike on the phone; a choice is made with pick
			// or type instead.
			case Picker or DatePicker: Host.Say("(use pick/type on it)"); return true;
		}
		if (e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault(g => g.NumberOfTapsRequired == 1) is { } tap)
		{
			// The position argument is null, so the tapped event carries no touch point, unlike a
			// finger on the phone.
			typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!.Invoke(tap, [v, null]);
			return true;
		}
		if (e.GetType().GetMethod("OnClicked", BindingFlags.Instance | BindingFlags.Public, System.Type.EmptyTypes) is { } clicked)
		{
			clicked.Invoke(e, null);
			return true;
		}
		if (e is VisualElement ve && ve.Behaviors.Select(x => x.GetType().GetProperty("Command")?.GetValue(x)).OfType<System.Windows.Input.ICommand>().FirstOrDefault() is { } command)
		{
			command.Execute(null);
			return true;
		}
		return false;
	}

	static VisualElement _focused;

	static void Focus(VisualElement view)
	{
		if (_focused != null && _focused != view) ((IView)_focused).IsFocused = false;
		((IView)view).IsFocused = true;
		_focused = view;
	}

	static bool Select(Element owner, object item)
	{
		switch (owner)
		{
			case SelectableItemsView { SelectionMode: SelectionMode.Multiple } m:
				if (!m.SelectedItems.Remove(item)) m.SelectedItems.Add(item);
				return true;
			case SelectableItemsView { SelectionMode: SelectionMode.Single } s:
				s.SelectedItem = item;
				return true;
			case ListView lv:
				var index = lv.ItemsSource.Cast<object>().ToList().IndexOf(item);
				lv.NotifyRowTapped(index, _itemViews.GetValueOrDefault((lv, item)) as Cell);
				return true;
			default:
				return false;
		}
	}

	public static void Type(Target t, string text)
	{
		switch (t.Thing)
		{
			case Dialog d: d.Typed = text; break;
			// Typing always ends as if the return key were pressed: the search runs, and an entry
			// or editor raises Completed, which on a phone happens only when the person presses
			// it.
			case SearchBar sb: sb.Text = text; ((ISearchBar)sb).SearchButtonPressed(); break;
			case Entry en: en.Text = text; ((IEntry)en).Completed(); break;
			case Editor ed: ed.Text = text; ((IEditor)ed).Completed(); break;
			case DatePicker dp: dp.Date = DateTime.Parse(text); break;
			// A slider is dragged to the value typed.
			case Slider sl: sl.Value = double.Parse(text, System.Globalization.CultureInfo.InvariantCulture); break;
			default: Host.Say("(not a text field)"); break;
		}
	}

	public static void Pick(Target t, string choice)
	{
		if (t.Thing is not Picker p) { Host.Say("(not a picker)"); return; }
		var choices = Choices(p);
		var index = choices.FindIndex(c => string.Equals(c, choice, StringComparison.OrdinalIgnoreCase));
		if (index < 0 && int.TryParse(choice, out var n)) index = n - 1;
		if (index < 0 || index >= choices.Count) { Host.Say("(no such choice)"); return; }
		p.SelectedIndex = index;
	}

	public static void Toggle(Target t)
	{
		switch (t.Thing)
		{
			case Switch sw: sw.IsToggled = !sw.IsToggled; break;
			case CheckBox cb: cb.IsChecked = !cb.IsChecked; break;
			case RadioButton rb: rb.IsChecked = !rb.IsChecked; break;
			default: Host.Say("(not a switch or checkbox)"); break;
		}
	}

	static long _touchId;

	// Touch points on the signature pad (in the pad's own units): pressed, moved ..., released.
	public static void Draw(Target t, List<Point> points)
	{
		var element = t.Thing as VisualElement;
		if (element?.Effects.OfType<TouchEffect>().FirstOrDefault() is not { } effect) { Host.Say("(not a signature pad)"); return; }
		// A single point is doubled so that a dot is still a press followed by a release at the
		// same spot.
		if (points.Count == 1) points.Add(points[0]);
		var id = ++_touchId;
		for (var i = 0; i < points.Count; i++)
		{
			var type = i == 0 ? TouchActionType.Pressed : i == points.Count - 1 ? TouchActionType.Released : TouchActionType.Moved;
			effect.OnTouchAction(element, new TouchActionEventArgs(id, type, points[i], i < points.Count - 1));
		}
	}

	sealed class PairComparer : IEqualityComparer<(object, object)>
	{
		public bool Equals((object, object) a, (object, object) b) => ReferenceEquals(a.Item1, b.Item1) && (ReferenceEquals(a.Item2, b.Item2) || a.Item2 is ValueTuple<string, object> && Equals(a.Item2, b.Item2));
		public int GetHashCode((object, object) p) => HashCode.Combine(System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item1), p.Item2 is ValueTuple<string, object> v ? v.GetHashCode() : System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(p.Item2));
	}
}

// The platform's dialogs: each request is drawn on top of the page until the person answers it.
sealed class Dialog
{
	public string Text, Typed;
	public PromptArguments Prompt;
	public readonly List<(string Label, Action Answer)> Buttons = new();

	public void Button(string label, Action answer) => Buttons.Add((label, () => { Screen.Dialogs.Remove(this); answer(); }));
}

class Dialogs : DispatchProxy
{
	public static void Install(Window window)
	{
		var manager = typeof(Window).GetProperty("AlertManager", BindingFlags.Instance | BindingFlags.NonPublic)!.GetValue(window)!;
		var field = manager.GetType().GetField("_subscription", BindingFlags.Instance | BindingFlags.NonPublic)!;
		if (field.GetValue(manager) == null)
			field.SetValue(manager, DispatchProxy.Create(field.FieldType, typeof(Dialogs)));
	}

	protected override object Invoke(MethodInfo method, object[] args)
	{
		var d = new Dialog();
		switch (args[1])
		{
			case AlertArguments a:
				d.Text = $"{a.Title}: {a.Message}";
				if (a.Accept != null) d.Button(a.Accept, () => a.SetResult(true));
				if (a.Cancel != null) d.Button(a.Cancel, () => a.SetResult(false));
				break;
			case ActionSheetArguments s:
				d.Text = s.Title;
				foreach (var b in s.Buttons.Prepend(s.Destruction).Append(s.Cancel).Where(b => b != null))
					d.Button(b, () => s.SetResult(b));
				break;
			case PromptArguments p:
				d.Text = $"{p.Title}: {p.Message}";
				d.Prompt = p;
				d.Typed = p.InitialValue;
				d.Button(p.Accept, () => p.SetResult(d.Typed));
				d.Button(p.Cancel, () => p.SetResult(null));
				break;
			default:
				return null;
		}
		Screen.Dialogs.Add(d);
		return null;
	}
}
