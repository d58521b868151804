/*
 * Models one node in a tree of action components, where each node has items, child nodes, a
 * required flag and a dirty flag. Its readiness, visibility and dirtiness are computed recursively
 * over Children. Items arrive once by message, refreshes reach only level-0 nodes, and a reset
 * message clears every node's dirty flag. Saving runs the children's Save commands before the
 * node's own OnSave, and Dispose removes the message registrations and disposes the child nodes.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Media;
using Microsoft.Maui.Storage;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Point = Microsoft.Maui.Devices.Sensors.Location;
using Shell = Microsoft.Maui.Controls.Shell;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class BaseActionComponentViewModel : BaseViewModel
{
    /// <summary>
    /// Defaults to 1, so a node reacts to RefreshActionsMessage only after Level is set to 0.
    /// </summary>
    private int _level = 1;
    private ICommand _onSave;
    private bool _isRequired;
    private bool _isDirty;
    private bool _alwaysShow;
    public ObservableCollection<Item> Items { init; get; } = [];
    public ObservableCollection<BaseActionComponentViewModel> Children { get; set; } = [];
    public List<string> ItemIds => Items.Select(item => item.Id).ToList();
    /// <summary>
    /// Invoked once, right after the items from LoadItemsForActionsMessage are added.
    /// </summary>
    protected Action OnLoadedItems { set; get; }
    public bool ShipmentAvailable => Items?.Count > 0;

    #region Public Properties

    public ICommand OnSave
    {
        get => _onSave;
        set => SetProperty(ref _onSave, value);
    }
    
    public ICommand Save => new Command(SaveCommand);

    public bool IsReady
    {
        get
        {

            // A node is ready when its own Validate passes and every child is ready, recursively;
            // a node with no children depends only on Validate.
            if (!Validate()) return false;

            return Children.All(child => child.IsReady);
        }
    }

    public bool IsRequired
    {
        get => _isRequired;
        // Changing the required flag resets the dirty flag to false.
        set => SetProperty(ref _isRequired, value, () => IsDirty = false);
    }

    public bool IsDirty
    {
        get
        {
            // Hidden nodes never report dirty, even if their own flag or their children are dirty.
            if (!ShowComponent)
                return false;

            return _isDirty || Children.Any(child => child.IsDirty);
        }
        set => SetProperty(ref _isDirty, value, () =>
        {
            // Marking a node dirty refreshes the readiness, visibility and shipment bindings.
            if (value)
                Refresh();
        });
    }

    public int Level
    {
        get => _level;
        set => SetProperty(ref _level, value);
    }

    public bool ShowComponent => ShouldShow();

    public bool AlwaysShow
    {
        get => _alwaysShow;
        set => SetProperty(ref _alwaysShow, value);
    }

    #endregion

    #region Constructors
    
    public BaseActionComponentViewModel()
    {
        WeakReferenceMessenger.Default.Register<LoadItemsForActionsMessage>(this, (_, m) =>
        {
            // Only the first LoadItemsForActionsMessage is applied, because the handler
            // unregisters itself after adding the items and running OnLoadedItems.
            m.Value.ForEach(Items.Add);
            OnLoadedItems?.Invoke();
            WeakReferenceMessenger.Default.Unregister<LoadItemsForActionsMessage>(this);
        });

        WeakReferenceMessenger.Default.Register<RefreshActionsMessage>(this, (_, _) =>
        {
            if (Level == 0)
                Refresh();
        });

        WeakReferenceMessenger.Default.Register<ResetActionsMessage>(this, (_, _) => { IsDirty = false; });
        Children.CollectionChanged += ChildrenOnCollectionChanged;
    }

    #endregion

    #region Overrides

    public override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (!disposing) 
            return;
        
        WeakReferenceMessenger.Default.Unregister<LoadItemsForActionsMessage>(this);
        WeakReferenceMessenger.Default.Unregister<RefreshActionsMessage>(this);
        WeakReferenceMessenger.Default.Unregister<ResetActionsMessage>(this);
        Children.CollectionChanged -= ChildrenOnCollectionChanged;
        // Children are disposed too, so disposing the root disposes the whole tree.
        Children.ForEach(bacvm => bacvm.Dispose());
    }

    #endregion
    
    #region Private Methods
    
    /// <summary>
    /// Adding or removing children can change IsReady, so it is announced again.
    /// </summary>
    private void ChildrenOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) =>
        OnPropertyChanged(nameof(IsReady));

    private void SaveCommand()
    {
        if (!IsReady)
            return;
        // IsDirty includes dirty children, so child saves run whenever the node is shown and any
        // descendant is dirty; the node's own OnSave runs afterwards either way.
        if (IsDirty)
            Children.ForEach(child => child.Save.Execute(null));
        OnSave?.Execute(null);
    }

    /// <summary>
    /// For a required, shown node, only the node's own _isDirty counts, not a dirty child. For
    /// example, required and shown with _isDirty false gives false.
    /// </summary>
    protected virtual bool Validate() => !IsRequired || !ShowComponent || _isDirty;

    /// <summary>
    /// A node is shown when it is required, when AlwaysShow is set, or when any child is shown.
    /// </summary>
    protected virtual bool ShouldShow() =>
        IsRequired || Children.Any(child => child.ShowComponent) || AlwaysShow;

    public virtual void Refresh()
    {
        OnPropertyChanged(nameof(IsReady));
        OnPropertyChanged(nameof(ShowComponent));
        OnPropertyChanged(nameof(ShipmentAvailable));
    }

    #endregion
}
