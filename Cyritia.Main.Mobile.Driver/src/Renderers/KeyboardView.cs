/*
 * Grid that exposes two bindable commands and a bindable closed-state margin, and copies that
 * margin into its own Margin whenever it changes. The commands are only stored here and nothing in
 * this class invokes them, so whatever binds to OnOpenCommand and OnCloseCommand must run them
 * elsewhere.
 */
namespace Cyritia.Main.Mobile.Driver.Controls
{
    public class KeyboardView : Grid
    {
        /// <summary>
        /// Two-way by default, so a Command assigned on the view side is pushed back to a bound
        /// source property.
        /// </summary>
        public static readonly BindableProperty OnOpenCommandProperty =
            BindableProperty.Create(propertyName: nameof(OnOpenCommand),
                                    returnType: typeof(Command),
                                    declaringType: typeof(KeyboardView),
                                    defaultValue: default(Command),
                                    defaultBindingMode: BindingMode.TwoWay,
                                    propertyChanged: OnOpenCommandPropertyChanged);

        /// <summary>
        /// Change callback for OnOpenCommand; it casts the sender back to KeyboardView and assigns
        /// the new Command to the property.
        /// </summary>
        private static void OnOpenCommandPropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            var view = (KeyboardView)bindable;
            view.OnOpenCommand = (Command)newvalue;
        }

        public Command OnOpenCommand
        {
            get { return (Command)GetValue(OnOpenCommandProperty); }
            set { SetValue(OnOpenCommandProperty, value); }
        }

        /// <summary>
        /// Unlike OnOpenCommandProperty, this registers no change callback, so the value is only
        /// stored and read back.
        /// </summary>
        public static readonly BindableProperty OnCloseCommandProperty =
            BindableProperty.Create(propertyName: nameof(OnCloseCommand),
                                    returnType: typeof(Command),
                                    declaringType: typeof(KeyboardView),
                                    defaultValue: default(Command),
                                    defaultBindingMode: BindingMode.TwoWay);

        public Command OnCloseCommand
        {
            get { return (Command)GetValue(OnCloseCommandProperty); }
            set { SetValue(OnCloseCommandProperty, value); }
        }

        /// <summary>
        /// One-way, so the view takes this value from a binding but never writes it back. The zero
        /// default is not passed to the change callback, so Margin is only touched once a value is
        /// actually set.
        /// </summary>
        public static readonly BindableProperty MarginWhenClosedProperty =
            BindableProperty.Create(propertyName: nameof(MarginWhenClosed),
                                    returnType: typeof(Thickness),
                                    declaringType: typeof(KeyboardView),
                                    defaultValue: new Thickness(0, 0, 0, 0),
                                    defaultBindingMode: BindingMode.OneWay,
                                    propertyChanged: OnMarginWhenClosedChanged);

        public Thickness MarginWhenClosed
        {
            get { return (Thickness)GetValue(MarginWhenClosedProperty); }
            set { SetValue(MarginWhenClosedProperty, value); }
        }

        /// <summary>
        /// Keeps Margin in step with MarginWhenClosed: setting it to Thickness(0, 0, 0, 20), for
        /// example, gives the grid a 20-unit bottom margin.
        /// </summary>
        private static void OnMarginWhenClosedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var view = (KeyboardView)bindable;
            view.MarginWhenClosed = (Thickness)newValue;
            view.Margin = view.MarginWhenClosed;
        }
    }
}
