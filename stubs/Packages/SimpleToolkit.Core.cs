// Stand-in for the SimpleToolkit.Core package (not served by any registry here): only the types
// and members the app calls. A host reports a click through ContentButton.OnClicked.
using System.Windows.Input;

namespace SimpleToolkit.Core
{
	public class ContentButton : Border
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(ContentButton));

		public ICommand Command
		{
			get => (ICommand)GetValue(CommandProperty);
			set => SetValue(CommandProperty, value);
		}

		public event EventHandler Clicked;

		public void OnClicked()
		{
			Clicked?.Invoke(this, EventArgs.Empty);
			if (Command?.CanExecute(null) == true)
				Command.Execute(null);
		}
	}

	public class Icon : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(Icon));

		public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(Icon));

		public ImageSource Source
		{
			get => (ImageSource)GetValue(SourceProperty);
			set => SetValue(SourceProperty, value);
		}

		public Color TintColor
		{
			get => (Color)GetValue(TintColorProperty);
			set => SetValue(TintColorProperty, value);
		}
	}
}
