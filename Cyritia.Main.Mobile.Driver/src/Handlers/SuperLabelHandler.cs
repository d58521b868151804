/*
 * Builds a native Android TextView for SuperLabel. Text, color, font style, wrapping, underline
 * and size are applied once, when the view is created. After that the mapper pushes only
 * Selectable and Text, so changes to the other properties do not reach the native view.
 */
using Android.Graphics;
using Microsoft.Maui;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Cyritia.Main.Mobile.Driver.Controls;

namespace Cyritia.Main.Mobile.Driver.Handlers
{
    public class SuperLabelHandler : ViewHandler<SuperLabel, Android.Widget.TextView>
    {
        public SuperLabelHandler() : base(PropertyMapper)
        {
        }

        public static void MapSelectable(ViewHandler<SuperLabel, Android.Widget.TextView> handler, SuperLabel control)
        {
            handler.PlatformView.SetTextIsSelectable(control.Selectable);
        }

        public static void TextPropertyChanged(ViewHandler<SuperLabel, Android.Widget.TextView> handler, SuperLabel control)
        {
            handler.PlatformView.Text = control.Text;
        }

        protected override void DisconnectHandler(Android.Widget.TextView platformView)
        {

            platformView.Dispose();

            base.DisconnectHandler(platformView);
        }

        protected override Android.Widget.TextView CreatePlatformView()
        {
            var textView = new Android.Widget.TextView(Context);

            textView.Enabled = true;
            textView.Focusable = true;
            textView.SetIncludeFontPadding(false);
            // Lets Android detect web, email, phone and map addresses in the text and turn them
            // into tappable links.
            textView.AutoLinkMask = Android.Text.Util.MatchOptions.All;
            textView.Text = VirtualView.Text;
            textView.SetTextColor(VirtualView.TextColor.ToPlatform());

            //FontAttributes
            switch (VirtualView.FontAttributes)
            {
                case Microsoft.Maui.Controls.FontAttributes.None:
                    textView.SetTypeface(null, TypefaceStyle.Normal);
                    break;
                case Microsoft.Maui.Controls.FontAttributes.Bold:
                    textView.SetTypeface(null, TypefaceStyle.Bold);
                    break;
                case Microsoft.Maui.Controls.FontAttributes.Italic:
                    textView.SetTypeface(null, TypefaceStyle.Italic);
                    break;
                default:
                    textView.SetTypeface(null, TypefaceStyle.Normal);
                    break;
            }

            //LineBreakMode
            switch (VirtualView.LineBreakMode)
            {
                // The truncation modes only force a single line. No ellipsis is configured here.
                case LineBreakMode.NoWrap:
                case LineBreakMode.HeadTruncation:
                case LineBreakMode.TailTruncation:
                case LineBreakMode.MiddleTruncation:
                    textView.SetSingleLine(true);
                    break;
                case LineBreakMode.WordWrap:
                case LineBreakMode.CharacterWrap:
                    textView.SetSingleLine(false);
                    break;
            }

            //TextDecorations
            switch (VirtualView.TextDecorations)
            {
                case Microsoft.Maui.TextDecorations.None:
                    textView.PaintFlags &= ~PaintFlags.UnderlineText;
                    break;
                case Microsoft.Maui.TextDecorations.Underline:
                    textView.PaintFlags |= PaintFlags.UnderlineText;
                    break;
            }
            // Font Size
            textView.TextSize = (float)VirtualView.FontSize;

            return textView;
        }

        /// <summary>
        /// Extends the generic view mapper. Selectable and Text are the only label-specific
        /// properties that update the native view after creation.
        /// </summary>
        public new static IPropertyMapper<SuperLabel, SuperLabelHandler> PropertyMapper = new PropertyMapper<SuperLabel, SuperLabelHandler>(ViewHandler.ViewMapper)
        {
            [nameof(SuperLabel.Selectable)] = MapSelectable,
            [nameof(SuperLabel.Text)] = TextPropertyChanged
        };
    }
}
