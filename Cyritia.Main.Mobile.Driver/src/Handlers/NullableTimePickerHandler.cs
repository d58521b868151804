/*
 * Android handler that lets a time picker have no time. The field shows either the formatted time
 * or a placeholder. Tapping or focusing it opens a 24-hour TimePickerDialog that has a Clear
 * button. The static mapper callbacks store the NullableTimePicker in Control and refresh the
 * shown text, and the click and focus handlers depend on Control having been set that way. Picking
 * a time writes Control.Time and the formatted text. Clear resets Time, calls ClearTime and
 * empties the text.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using Microsoft.Maui;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Cyritia.Main.Mobile.Driver.Renderers;
using System;

namespace Cyritia.Main.Mobile.Driver.Handlers
{
    public class NullableTimePickerHandler : TimePickerHandler
    {
        /// <summary>
        /// Kept while a dialog exists so a repeated click or focus reuses the check in
        /// ShowTimePicker instead of stacking dialogs. The OK callback resets it to null.
        /// </summary>
        TimePickerDialog _dialog;

        public NullableTimePickerHandler() : base(PropertyMapper)
        {
        }

        /// <summary>
        /// Copied from the control by FormatChanged and used only by SetTime. SetShownValue reads
        /// control.Format directly instead.
        /// </summary>
        public string Format { get; set; }
        public NullableTimePicker Control { get; set; }

        public static void PlaceHolderChanged(TimePickerHandler handler, NullableTimePicker control)
        {
            (handler as NullableTimePickerHandler).Control = control;
            SetShownValue(handler, control);
        }

        public static void NullableTimeChanged(TimePickerHandler handler, NullableTimePicker control)
        {
            (handler as NullableTimePickerHandler).Control = control;
            SetShownValue(handler, control);
        }

        public static void FormatChanged(TimePickerHandler handler, NullableTimePicker control)
        {
            (handler as NullableTimePickerHandler).Control = control;
            (handler as NullableTimePickerHandler).Format = control.Format;
        }

        public static void TextColorChanged(TimePickerHandler handler, NullableTimePicker control)
        {
            handler.PlatformView.SetTextColor(control.TextColor.ToAndroid());
        }

        /// <summary>
        /// Example: NullableTime 14:30 with Format "HH:mm" shows "14:30". A null time shows
        /// PlaceHolder.
        /// </summary>
        private static void SetShownValue(TimePickerHandler handler, NullableTimePicker control)
        {
            MauiTimePicker platformControl = handler.PlatformView;
            string shownValue;
            if (control.NullableTime != null)
            {
                // A default DateTime is midnight, so adding the TimeSpan yields a time of day that
                // the format string can render. A span of a day or more rolls over, and a time
                // format shows only the remainder.
                DateTime d = new DateTime();
                d = d.Add((TimeSpan)control.NullableTime);
                shownValue = d.ToString(control.Format);
            }
            else
            {
                shownValue = control.PlaceHolder;
            }
            platformControl.Text = shownValue;
        }

        protected override void ConnectHandler(MauiTimePicker platformView)
        {
            base.ConnectHandler(platformView);
            platformView.Click += OnPickerClick;
            // Focus also opens the dialog, so tapping may raise both click and focus; a dialog that
            // is already showing is not built again.
            platformView.FocusChange += PlatformView_FocusChange;
            // Fixed 12-pixel left inset. The other sides get zero.
            platformView.SetPadding(12, 0, 0, 0);
        }

        private void PlatformView_FocusChange(object sender, View.FocusChangeEventArgs e)
        {
            // Only gaining focus opens the dialog. Losing focus does nothing.
            if (e.HasFocus == true) ShowTimePicker();
        }

        protected override void DisconnectHandler(MauiTimePicker platformView)
        {
            base.DisconnectHandler(platformView);
            platformView.Click -= OnPickerClick;
            platformView.FocusChange -= PlatformView_FocusChange;
        }

        void OnPickerClick(object sender, EventArgs e)
        {
            ShowTimePicker();
        }

        void ShowTimePicker()
        {
            // Skips creation when a dialog is already on screen, which absorbs the
            // click-plus-focus double trigger.
            if (_dialog != null && _dialog.IsShowing) return;
            // A null time opens the dialog at 00:00. The true argument requests the 24-hour clock.
            CreateTimePickerDialog(Control.NullableTime?.Hours ?? 0, Control.NullableTime?.Minutes ?? 0, true);
            _dialog.Show();
        }

        void CreateTimePickerDialog(int hours, int minutes, bool is24HourView)
        {
            _dialog = new TimePickerDialog(Context, (o, e) =>
            {
                SetTime(new TimeSpan(e.HourOfDay, e.Minute, 0));
                _dialog = null;
            },
                hours, minutes, is24HourView);
            // SetButton2 fills the dialog's second (negative) button slot. Clearing empties the
            // text directly rather than showing the placeholder.
            _dialog.SetButton2("Clear", (sender, e) =>
            {
                Control.Time = new TimeSpan(0);
                Control.ClearTime();
                PlatformView.Text = "";
            });
        }
        void SetTime(TimeSpan time)
        {
            Control.Time = time;
            DateTime d = new DateTime();
            d = d.Add(time);
            PlatformView.Text = d.ToString(Format);
        }

        /// <summary>
        /// Hides the base mapper and starts from the generic view mapper. The constructor passes
        /// this one in, so these four keys drive the time-picker updates.
        /// </summary>
        public new static IPropertyMapper<NullableTimePicker, TimePickerHandler> PropertyMapper = new PropertyMapper<NullableTimePicker, TimePickerHandler>(ViewHandler.ViewMapper)
        {
            [nameof(NullableTimePicker.PlaceHolder)] = PlaceHolderChanged,
            [nameof(NullableTimePicker.NullableTime)] = NullableTimeChanged,
            [nameof(NullableTimePicker.Format)] = FormatChanged,
            [nameof(NullableTimePicker.TextColor)] = TextColorChanged,
        };
    }
}
