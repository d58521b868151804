/*
 * Fills the email shortcut button from the customer of an item detail view model each time the
 * binding context changes, provided proof-of-delivery permission is set.
 */
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views.Menus;

/// <summary>
/// A bottom menu that replicates the top toolbar POD options
/// </summary>
public partial class ItemDetailMenu : BottomMenuView, IDisposable
{
    public ItemDetailMenu()
    {
        InitializeComponent();
        // The handler stays attached until Dispose removes it, so each later context change runs
        // it again.
        this.BindingContextChanged += PopulatePodShortcuts;
    }
    
    /// <inheritdoc />
    public new void Dispose()
    {
        base.Dispose();
        this.BindingContextChanged -= PopulatePodShortcuts;
    }
    
    private void PopulatePodShortcuts(object sender, EventArgs e)
    {   if (sender is not ItemDetailMenu { BindingContext: ItemDetailViewModel vm }
            || vm.Item?.Customer is not {} customer)
            return;
        if (!StorageManager.Instance.ProofOfDeliveryPermission)
            return;
        
        MainThread.BeginInvokeOnMainThread(() =>
        {   CustomerEmails = PhoneEmailButton.ParseDuplicateValues(customer.Email);
            // A null or empty parse result returns early and leaves the button's earlier list in
            // place.
            if (CustomerEmails is not { Count: > 0 })
                return;
            
            PodEmailButton.ItemList = CustomerEmails.ToList();
            // The setting is compared after lowercasing and trimming, so " True " preselects the
            // first email and any other value clears the selection.
            PodEmailButton.SelectedItem = StorageManager.Instance.ProofOfDeliveryEmail
                                              .ToLower().Trim() is "true"
                                              ? CustomerEmails[0]
                                              : null;
        });
    }
}
