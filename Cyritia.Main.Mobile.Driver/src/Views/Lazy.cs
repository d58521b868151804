/*
 * Wraps the toolkit's LazyView so that its content is created only once the bindable Load property
 * turns from false to true, at which point the view fades in and loads.
 */
using CommunityToolkit.Maui.Views;

namespace Cyritia.Main.Mobile.Driver.Views;

public class Lazy<TView> : LazyView<TView>
    where TView : View, new()
{
    public static readonly BindableProperty LoadProperty = BindableProperty.Create(
           nameof(Load), typeof(bool), typeof(Lazy<TView>), false, BindingMode.OneWay,
           propertyChanged: OnLoadChanged);

    private bool _loaded;

    public Lazy()
    {
        // The view itself ignores input, but its children are not made input-transparent with it.
        InputTransparent = true;
        CascadeInputTransparent = false;

        Opacity = 0;
    }

    public bool Load
    {
        get => (bool)GetValue(LoadProperty);
        set => SetValue(LoadProperty, value);
    }

    private static async void OnLoadChanged(BindableObject bindable, object oldVal, object newVal)
    {
        // Acts only on a false-to-true change, and only while no load has finished.
        if (!(bool)oldVal && (bool)newVal && bindable is Lazy<TView> lazyView && !lazyView._loaded)
        {
            lazyView.FadeTo(1, 300, Easing.Linear);

            // Ensure content is loaded
            await lazyView.LoadViewAsync();
            lazyView._loaded = true;
        }
    }
}
