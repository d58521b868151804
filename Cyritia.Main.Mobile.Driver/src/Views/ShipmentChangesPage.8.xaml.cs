/*
 * Turns a shipment form's pending changes into a reviewable list and saves them when the bound
 * form reports it was saved. The constructor wraps each change from the view model, sends the Back
 * action to navigation, and subscribes to inspection errors. A save first runs inspection over the
 * bound change list, then passes every wrapped change to the change processor against one new
 * shipment, flags the shipment as updated and navigates two levels up. A `saving` flag stops
 * overlapping saves, and inspection errors that are not warnings clear it so a later save can run.
 */
using Microsoft.Maui.Controls.Xaml;
using Newtonsoft.Json;
using Cyritia.Main.Enums;
using Cyritia.Main.Global.Enums;
using Cyritia.Main.Logic.Model;
using Cyritia.Main.Mobile.Driver.Bindings;
using Cyritia.Main.Mobile.Driver.DependencyInjection;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.SyncData.Core.Services;
using Cyritia.Main.Mobile.SyncData.Core.Services.Interface;
using System.ComponentModel;
using System.Diagnostics;

namespace Cyritia.Main.Mobile.Driver.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class ShipmentChangesPage : ContentPage
{
    public ShipmentChangesPage(ShipmentFormViewModel vm)
    {
        // Each tuple's object and flag are passed in that order to a new `Change`, one entry per
        // view-model change.
        List<(object bd, bool)> bds = vm.GetChanges();
        changes = [];
        foreach ((object, bool) b in bds)
            changes.Add(new Change(b.Item1, b.Item2));
        vm.ActionAsync += Vm_ActionAsync;

        InitializeComponent();
        Debug.WriteLine("Save - 1.14 - " + bds.Where(b => b.bd is ObstructionBinding).Count());
        processInspectionService = new();
        processInspectionService.ErrorOccured += (ProcessInspectionService service, Logic.Model.Message message, ConsignmentFile file) =>
        {
            if (message.Severity == Severity.Warning)
            {
                // A warning only adds text to a change already marked as an error; if no change is
                // marked, the warning is not shown.
                var change = changes.FirstOrDefault(a => a.Error);
                if (change is not null)
                {
                    change.MessageColor = Colors.Orange;
                    change.Message += $" Warning: {message.Sender} {message.Text}";
                }
            }
            else
            {
                // Find the first change, that has an error
                var change = changes.FirstOrDefault(a => a.Error);
                if (change is not null)
                {
                    change.MessageColor = Colors.Red;
                    change.Message += $" Error: {message.Sender} - {message.Text}";
                }
                // If no change was found, find the first change.. that is not a note
                else if((change = changes.FirstOrDefault(a => a.ChangeViewModel is not NotePresentationViewModel)) is not null)
                {
                    // With no change yet marked, the first non-note change becomes the error
                    // holder, and its message is replaced rather than appended.
                    change.Error = true;
                    change.MessageColor = Colors.Red;
                    change.Message = $"Error: {message.Sender} - {message.Text}";
                }
                // If anything just breaks, show a general error
                else
                {
                    // When every change is a note or the list is empty, a general error entry is
                    // placed at the top so the message is still visible.
                    changes.Insert(0, new Change(new ErrorChange("general"))
                    {
                        Error = true,
                        MessageColor = Colors.Red,
                        Message = $"Error: {message.Sender} - {message.Text}",
                        ReadOnly = false,
                    });
                }
                saving = false;
            }
        };
        // Read after `InitializeComponent`, so the XAML-assigned context is used; any other
        // context type means Saved is never handled.
        binding = this.BindingContext as ShipmentFormBinding;
        if (binding is not null)
            binding.PropertyChanged += Binding_PropertyChanged;
    }

    private async void Vm_ActionAsync(ShipmentFormViewModel sender, ActionType type, object? arg)
    {
        switch (type)
        {
            case ActionType.Back:
                // `../..` pops two route levels in Shell navigation.
                await Shell.Current.GoToAsync("../..");
                break;
        }
    }

    private void Binding_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(binding.Saved))
        {
            if (binding.Saved && !saving)
            {
                saving = true;
                try
                {
                    var processShipment = new ProcessShipmentService(App.ProcessService);
                    var changeProcessor = IoC.GetJITService<IChangeProcessor>();
                    // Inspection and every processed change share this one shipment, built from
                    // the bound consignment and a new `StoreFile`.
                    var shipment = Shipment.CreateNew(binding.Consignment, new StoreFile());
                    processInspectionService.InspectShipmentChanges(binding.ChangeList, shipment);
                    foreach (var change in changes)
                    {
                        changeProcessor.ProcessChange(processShipment, change.ChangeViewModel, shipment);
                    }
                    GlobalContext.AppContext.StateContainer.SetState(StateType.ShipmentUpdated);
                    Shell.Current.GoToAsync("../..");
                }
                catch (Exception ex)
                {
                    SaveError(ex.Message);
                }
            }
        }
    }
}
