/*
 * Label with an extra bindable Selectable flag that defaults to true; nothing in this class reads
 * the flag.
 */
namespace Cyritia.Main.Mobile.Driver.Controls
{
    public class SuperLabel : Label
    {
        /// <summary>
        /// One-way and defaulting to true, so the flag reads true unless a binding or setter
        /// changes it.
        /// </summary>
        public static readonly BindableProperty SelectableProperty =
            BindableProperty.Create(propertyName: nameof(Selectable),
                                    returnType: typeof(bool),
                                    declaringType: typeof(SuperLabel),
                                    defaultValue: true,
                                    defaultBindingMode: BindingMode.OneWay);

        public bool Selectable
        {
            get { return (bool)GetValue(SelectableProperty); }
            set { SetValue(SelectableProperty, value); }
        }
    }
}
