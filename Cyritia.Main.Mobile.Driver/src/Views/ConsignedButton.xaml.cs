namespace Cyritia.Main.Mobile.Driver.Views;

using Microsoft.Maui.Controls;

/// <summary>
/// Button used to toggle between confirmed, and non-confirmed orders.
/// </summary>
public partial class ConsignedButton : Border
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ConsignedButton"/> class.
    /// </summary>
    public ConsignedButton()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// Handles PropertyChanged of the inner MainButton, not of this border; the XAML wires it up.
    /// </summary>
    private void Border_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainButton.BackgroundColor))
        {
            // Re-measures this border whenever the button's bound fill colour changes.
            this.InvalidateMeasure();
        }
    }
}
