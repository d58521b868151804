/*
 * Shows a checklist whose rows come from PopulateChecklistMessage messages: each non-empty list
 * replaces the stack's children with one ChecklistItemComponent per item. The view model is
 * initialized on load, and unloading detaches both lifecycle handlers and the message
 * registration.
 */
using System.Linq;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls.Xaml;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.ViewModels;

namespace Cyritia.Main.Mobile.Driver.Views;

public partial class ChecklistComponent : ActionComponent
{
    #region Properties
    public ChecklistViewModel CLVM { get; set; } 
    #endregion
    
    #region Constructors
    public ChecklistComponent()
    {
        CLVM = new ChecklistViewModel();
        BindingContext = VM = CLVM;
        
        InitializeComponent();
        WeakReferenceMessenger.Default.Register<PopulateChecklistMessage>(this, (r, m) =>
        {
            // A null or empty checklist is ignored, so the rows already shown stay in place.
            if (m.Value.Checklist?.Any() ?? false)
            {
                // The rows are rebuilt through the dispatcher, so the stack is changed on the UI
                // thread whichever thread sent the message.
                Dispatcher.Dispatch(() =>
                {
                    this.ContentStack.Clear();

                    m.Value.Checklist.ForEach(clivm =>
                    {
                        this.ContentStack.Children.Add(new ChecklistItemComponent(clivm));
                    });
                });
            }
        });
        
        this.Loaded += OnLoaded;
        this.Unloaded += OnUnloaded;
    }
    
    private async void OnLoaded(object? sender, EventArgs e)
    {
        await VM.Init();
    }

    private void OnUnloaded(object? sender, EventArgs e)
    {
        // Registration happens only in the constructor, so a component that is unloaded and then
        // loaded again runs neither Init nor the checklist handler.
        this.Loaded -= OnLoaded;
        this.Unloaded -= OnUnloaded;
        
        WeakReferenceMessenger.Default.Unregister<PopulateChecklistMessage>(this);
    } 
    #endregion
}
