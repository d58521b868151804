/*
 * A Border view whose property-change handler requests a new layout measure only when
 * BackgroundColor changes.
 */
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ConsignmentButton : Border {
    public ConsignmentButton() {
        InitializeComponent();
    }

    private void Border_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
        // Changes to any other property are ignored.
        if (e.PropertyName == "BackgroundColor") {
            InvalidateMeasure();
        }
    }
}
