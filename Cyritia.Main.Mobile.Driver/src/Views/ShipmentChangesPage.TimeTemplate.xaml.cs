/*
 * Builds, in code, the view for one time-valued shipment change: a name label, a bordered time
 * picker with a clock icon, and a message row under them. Every property comes from bindings on
 * the item's context, such as Name, Value, ReadOnly, ShowMessage, MessageColor and Message. Pairs
 * of data triggers on ShowMessage switch the label colour and border stroke between the bound
 * MessageColor and theme dynamic resources. Styles and the converter are read from
 * application-level resources through FindResource.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Controls.Shapes;

namespace Cyritia.Main.Mobile.Driver.Views {
    public partial class ShipmentChangesPage {
        private sealed partial class ChangeTemplate {
            /// <summary>
            /// Returns a new tree on each call, so each item gets its own controls and triggers;
            /// the root stack is returned as object to serve as the template's content.
            /// </summary>
            internal object LoadDataTemplate() {
                var changeStack = new VerticalStackLayout {
                    Style = (Style)FindResource("StacklayoutShipmentChange")
                };

                var nameLabel = new Label {
                    Style = (Style)FindResource("LabelShipmentChange")
                };
                nameLabel.SetBinding(Label.TextProperty, "Name");

                // The true and false triggers below cover each state of ShowMessage, so the colour
                // is set in both states.
                var nameMessageTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("ShowMessage"),
                    Value = "true"
                };
                nameMessageTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = new Binding("MessageColor")
                });
                nameLabel.Triggers.Add(nameMessageTrigger);

                var nameNoMessageTrigger = new DataTrigger(typeof(Label)) {
                    Binding = new Binding("ShowMessage"),
                    Value = "false"
                };
                nameNoMessageTrigger.Setters.Add(new Setter {
                    Property = Label.TextColorProperty,
                    Value = new DynamicResource("CyritiaBlack")
                });
                nameLabel.Triggers.Add(nameNoMessageTrigger);
                changeStack.Children.Add(nameLabel);

                var valueBorder = new Border {
                    Style = (Style)FindResource("FrameShipmentChangeHeightRequest"),
                    Padding = new Thickness(6, 0)
                };

                // Same pair of triggers as on the label, applied to the border stroke, so the
                // frame takes the message colour when a message is shown.
                var borderMessageTrigger = new DataTrigger(typeof(Border)) {
                    Binding = new Binding("ShowMessage"),
                    Value = "true"
                };
                borderMessageTrigger.Setters.Add(new Setter {
                    Property = Border.StrokeProperty,
                    Value = new Binding("MessageColor")
                });
                valueBorder.Triggers.Add(borderMessageTrigger);

                var borderNoMessageTrigger = new DataTrigger(typeof(Border)) {
                    Binding = new Binding("ShowMessage"),
                    Value = "false"
                };
                borderNoMessageTrigger.Setters.Add(new Setter {
                    Property = Border.StrokeProperty,
                    Value = new DynamicResource("CyritiaWhite")
                });
                valueBorder.Triggers.Add(borderNoMessageTrigger);

                // The grid has no rows or columns, so the picker and the icon share one cell and
                // the icon sits over the picker's right end.
                var valueGrid = new Grid();
                CompressedLayout.SetIsHeadless(valueGrid, true);

                var timePicker = new Renderers.NullableTimePicker {
                    VerticalOptions = LayoutOptions.Center
                };
                timePicker.SetBinding(TimePicker.TimeProperty, "Value");
                // The picker is enabled only through the InverseBool resource applied to ReadOnly;
                // if that key is missing, the converter is null and ReadOnly binds unconverted.
                timePicker.SetBinding(VisualElement.IsEnabledProperty,
                    new Binding("ReadOnly", converter: (IValueConverter)FindResource("InverseBool")));
                valueGrid.Children.Add(timePicker);

                var clockIcon = new FontImageSource {
                    FontFamily = "FARegular",
                    Glyph = FontAwesome.Regular.Clock
                };
                clockIcon.SetDynamicResource(FontImageSource.ColorProperty, "CyritiaGray2");

                // InputTransparent lets taps on the icon pass through to the picker under it.
                var clockImage = new Image {
                    HorizontalOptions = LayoutOptions.End,
                    Margin = new Thickness(8, 8, 0, 8),
                    InputTransparent = true,
                    Source = clockIcon
                };
                valueGrid.Children.Add(clockImage);

                valueBorder.Content = valueGrid;
                changeStack.Children.Add(valueBorder);

                var messageStack = new HorizontalStackLayout {
                    Style = (Style)FindResource("MessageStack")
                };
                messageStack.Children.Add(new Ellipse());

                var messageLabel = new Label {
                    Style = (Style)FindResource("LabelShipmentChangeMessage")
                };
                messageLabel.SetBinding(Label.TextColorProperty, "MessageColor");
                // Message is bound one-way, so the label only shows the value and never writes
                // back to the source.
                messageLabel.SetBinding(Label.TextProperty, new Binding("Message", BindingMode.OneWay));
                messageStack.Children.Add(messageLabel);

                changeStack.Children.Add(messageStack);
                return changeStack;
            }

            /// <summary>
            /// Looks only in Application.Current's resource dictionary, not in page or element
            /// resources. It returns null when there is no current application or the key is
            /// absent, and the casts at the call sites then give a null style or converter.
            /// </summary>
            private static object FindResource(string key) {
                var application = Application.Current;
                if (application != null && application.Resources.TryGetValue(key, out var value)) {
                    return value;
                }
                return null;
            }
        }
    }
}
