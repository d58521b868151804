/*
 * Builds in code the view for a single date change. A vertical stack holds the change name, a
 * bordered date picker with a calendar icon, and a message row. Each call to LoadDataTemplate
 * creates a new, unattached tree. Every binding in it resolves against whatever Change object
 * becomes its binding context. Triggers on ShowMessage switch the name colour and the border
 * stroke between MessageColor and theme resources.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using global::System;
using global::System.Collections.Generic;
using global::System.Linq;
using global::System.Reflection;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Renderers;
namespace Cyritia.Main.Mobile.Driver.Views {
	public partial class ShipmentChangesPage : global::Microsoft.Maui.Controls.ContentPage {
		private sealed partial class DateChangeTemplate {
			/// <summary>
			/// Styles are applied as dynamic resources, so they resolve once the tree joins a
			/// resource scope and follow any later change to those resources.
			/// </summary>
			internal object LoadDataTemplate() {
				var changeStack = new VerticalStackLayout();
				changeStack.SetDynamicResource(VisualElement.StyleProperty, "StacklayoutShipmentChange");

				var nameLabel = new Label();
				nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(Change.Name)));
				nameLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChange");
				// The two triggers on ShowMessage are a pair. Both are needed so the name goes
				// back to CyritiaBlack once the message is hidden. Without the "false" trigger the
				// message colour would stay after ShowMessage turns off.
				nameLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
					Binding = new Binding(nameof(Change.ShowMessage)),
					Value = "true",
					Setters = { new Setter { Property = Label.TextColorProperty, Value = new Binding(nameof(Change.MessageColor)) } }
				});
				nameLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
					Binding = new Binding(nameof(Change.ShowMessage)),
					Value = "false",
					Setters = { new Setter { Property = Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("CyritiaBlack") } }
				});
				changeStack.Children.Add(nameLabel);

				var changeFrame = new Border();
				changeFrame.SetDynamicResource(VisualElement.StyleProperty, "FrameShipmentChange");
				// This is a local value, so it wins over any Padding in the FrameShipmentChange
				// style. It gives 11 units on the left and right and none on the top and bottom.
				changeFrame.Padding = new Thickness(11, 0);
				// The frame stroke follows the same pairing as the name colour. It shows
				// MessageColor while a message is visible and CyritiaWhite otherwise.
				changeFrame.Triggers.Add(new DataTrigger(typeof(Border)) {
					Binding = new Binding(nameof(Change.ShowMessage)),
					Value = "true",
					Setters = { new Setter { Property = Border.StrokeProperty, Value = new Binding(nameof(Change.MessageColor)) } }
				});
				changeFrame.Triggers.Add(new DataTrigger(typeof(Border)) {
					Binding = new Binding(nameof(Change.ShowMessage)),
					Value = "false",
					Setters = { new Setter { Property = Border.StrokeProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("CyritiaWhite") } }
				});

				var dateContainer = new Grid();
				// A headless Grid only arranges its children and adds no native view of its own.
				// Both children share its single cell, so the icon overlays the picker border.
				CompressedLayout.SetIsHeadless(dateContainer, true);

				var dateFrame = new Border();
				dateFrame.SetDynamicResource(VisualElement.StyleProperty, "FrameShipmentChangeHeightRequest");
				var datePicker = new BorderlessDatePicker();
				// DatePicker.Date binds two-way by default, so a date the user picks is written
				// back to Change.Value.
				datePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Change.Value)));
				var dateGrid = new Grid();
				dateGrid.Children.Add(datePicker);
				dateFrame.Content = dateGrid;
				dateContainer.Children.Add(dateFrame);

				var calendarIcon = new Image {
					HorizontalOptions = LayoutOptions.End,
					Margin = new Thickness(8, 8, 0, 8),
				};
				var calendarSource = new FontImageSource {
					FontFamily = "FARegular",
					Glyph = FontAwesome.Regular.Calendar,
				};
				calendarSource.SetDynamicResource(FontImageSource.ColorProperty, "CyritiaGray2");
				calendarIcon.Source = calendarSource;
				// The icon is added after dateFrame, so it draws on top of it.
				// HorizontalOptions.End pins it to the right edge of the shared cell.
				dateContainer.Children.Add(calendarIcon);

				changeFrame.Content = dateContainer;
				changeStack.Children.Add(changeFrame);

				var messageStack = new HorizontalStackLayout();
				messageStack.SetDynamicResource(VisualElement.StyleProperty, "MessageStack");
				messageStack.Children.Add(new Ellipse());

				var messageLabel = new Label();
				messageLabel.SetDynamicResource(VisualElement.StyleProperty, "LabelShipmentChangeMessage");
				messageLabel.SetBinding(Label.TextColorProperty, new Binding(nameof(Change.MessageColor)));
				// The message row always takes its colour from MessageColor, the same value the
				// triggers use for the name and the stroke.
				messageLabel.SetBinding(Label.TextProperty, new Binding(nameof(Change.Message)));
				messageStack.Children.Add(messageLabel);
				changeStack.Children.Add(messageStack);

				// The stack is returned without a binding context and inherits one from wherever
				// it is placed.
				return changeStack;
			}
		}
	}
}
