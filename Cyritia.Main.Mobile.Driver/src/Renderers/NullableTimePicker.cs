/*
 * Extends the time picker with a nullable time value and a placeholder string. Setting
 * NullableTime writes both its own bindable slot and the base Time, and a zero time is stored as
 * null, so midnight and "no value" cannot be told apart. Changes to Time, changes to the text
 * color, and loss of focus each copy the current Time back into NullableTime to keep the two in
 * step.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Primitives;

using Cyritia.Main.Mobile.Driver.CoreFunctionality;

namespace Cyritia.Main.Mobile.Driver.Renderers
{
    public class NullableTimePicker : TimePicker
    {
        public static readonly BindableProperty PlaceHolderProperty = BindableProperty.Create("PlaceHolder", typeof(string), typeof(NullableTimePicker), "", BindingMode.TwoWay);
        public static readonly BindableProperty NullableTimeProperty = BindableProperty.Create("NullableTime", typeof(TimeSpan?), typeof(NullableTimePicker), null, BindingMode.OneWay);

        public NullableTimePicker() : base()
        {
            // The localized hour and minute words are wrapped in single quotes, so the format
            // treats them as literal text. OriginalFormat keeps a copy of the built format.
            Format = OriginalFormat = "H '" + Util.GetLocalized("Common_Hours") + "' m '" + Util.GetLocalized("Common_Minutes") + "'";
        }

        public string PlaceHolder
        {
            get { return (string)GetValue(PlaceHolderProperty); }
            set
            {
                SetValue(PlaceHolderProperty, value);
            }
        }

        public TimeSpan? NullableTime
        {
            get { return (TimeSpan?)GetValue(NullableTimeProperty); }
            set
            {
                // default(TimeSpan) is zero, so a value of 00:00 is stored as null.
                value = value == default(TimeSpan) ? null : value;
                SetValue(NullableTimeProperty, value);
                SetValue(TimeProperty, value);
            }
        }

        public string OriginalFormat { get; private set; }

        public void ClearTime()
        {
            NullableTime = null;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // After a new binding context arrives, a zero time is reset to null.
                if (NullableTime == default(TimeSpan))
                {
                    NullableTime = null;
                }
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if ((propertyName == TextColorProperty.PropertyName) ||
            (propertyName == TimeProperty.PropertyName) ||
            ((propertyName == VisualElement.IsFocusedProperty.PropertyName) && (!IsFocused)))
            {
                // For example, when Time becomes 08:30, NullableTime becomes 08:30. When Time
                // becomes 00:00, the setter turns it into null.
                NullableTime = Time;
            }
        }
    }
}
