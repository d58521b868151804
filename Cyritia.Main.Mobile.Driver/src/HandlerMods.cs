/*
 * Changes the Android views behind several MAUI controls by appending actions to their handler
 * property mappers. Each action runs when a handler maps its view, after the built-in mapping, so
 * it overrides the default look. Init registers the picker, entry and editor border changes and
 * the overscroll settings. It needs to run before those controls get their handlers, typically at
 * startup.
 */
using Android.Content.Res;
using Android.Graphics;
using Android.Views;
using Microsoft.Maui.Handlers;

namespace Cyritia.Main.Mobile.Driver
{
    public static class HandlerMods
    {
        public static void Init()
        {
            Borderless();
            RefreshView();
            ScrollView();
            CollectionView();
        }

        private static void Borderless()
        {
            // Clearing the background drawable and making its tint transparent removes the
            // picker's native underline and frame.
            PickerHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
                handler.PlatformView.Background = null;
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
            });

            DatePickerHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
            });

            // Entry and Editor keep their background drawable, but a transparent tint hides the
            // underline it draws.
            EntryHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
                var color = Android.Graphics.Color.Transparent;
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(color);
            });

            EditorHandler.Mapper.AppendToMapping("Borderless", (handler, view) =>
            {
                var color = Android.Graphics.Color.Transparent;
                handler.PlatformView.BackgroundTintList = ColorStateList.ValueOf(color);
            });
        }

        private static void SuperLabel()
        {
            LabelHandler.Mapper.AppendToMapping("SuperLabel", (handler, view) =>
            {
            });
        }

        private static void RefreshView()
        {
            RefreshViewHandler.Mapper.AppendToMapping("RefreshView", (handler, view) =>
            {
                // Always shows the overscroll effect even when content fits, so pulling still
                // gives visual feedback.
                handler.PlatformView.OverScrollMode = OverScrollMode.Always;
            });
        }

        private static void ScrollView()
        {
            ScrollViewHandler.Mapper.AppendToMapping("ScrollView", (handler, view) =>
            {
                // Plain scroll views only show the overscroll effect when their content is larger
                // than the view.
                handler.PlatformView.OverScrollMode = OverScrollMode.IfContentScrolls;
            });
        }

        private static void CollectionView()
        {
            Microsoft.Maui.Controls.Handlers.Items.CollectionViewHandler.Mapper.AppendToMapping("CollectionView", (handler, view) =>
            {
            });
        }
    }
}
