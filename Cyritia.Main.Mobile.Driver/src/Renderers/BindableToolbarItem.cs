/*
 * Adds a bindable visibility flag to a toolbar item, which shows or hides the item by inserting it
 * into or removing it from its parent page's toolbar item list. The change handler acts only once
 * the item has a parent. It queues the list edit on the main thread instead of making it inline.
 */
using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class BindableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(BindableToolbarItem), defaultValue: true, BindingMode.OneWay, propertyChanged: OnIsVisibleChanged);

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }

        private static void OnIsVisibleChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            // A change made before the item has a parent is ignored, and nothing in this class
            // applies it later.
            if (bindable is BindableToolbarItem toolbarItem && toolbarItem.Parent != null)
            {
                // Precondition: the parent must be a ContentPage, because this cast throws for any
                // other parent type.
                var toolbarItems = ((ContentPage)toolbarItem.Parent).ToolbarItems;
                // The Contains checks keep the item from being added twice or removed when it is
                // absent.
                if ((bool)newvalue && !toolbarItems.Contains(toolbarItem))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        toolbarItems.Add(toolbarItem);
                    });
                }
                else if (!(bool)newvalue && toolbarItems.Contains(toolbarItem))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        toolbarItems.Remove(toolbarItem);
                    });
                }
            }
        }
    }
}
