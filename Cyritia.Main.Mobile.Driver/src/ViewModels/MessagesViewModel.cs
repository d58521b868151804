/*
 * Shows the free-text messages held in ServerProxy.DataContainer grouped by day, lets the user
 * send a new one and call the dispatch number. Additions or changes to that shared message list
 * rebuild Messages and ask the view, through WeakReferenceMessenger, to scroll down. Loading also
 * marks every unconfirmed message flagged Outgoing as confirmed, cancels its notification and
 * queues a sync. OnAppearing fills DispatchPhoneNr from the first office.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Input;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel.Communication;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class MessagesViewModel : BaseViewModel
{
    private bool _isRefreshing;
    private string _dispatchPhoneNr;
    private string _newMessageText = string.Empty;

    public bool IsRefreshing
    {
        get => _isRefreshing;
        set => SetProperty(ref _isRefreshing, value);
    }

    public string NewMessageText
    {
        get => _newMessageText;
        set => SetProperty(ref _newMessageText, value);
    }

    public string DispatchPhoneNr
    {
        get => _dispatchPhoneNr;
        set => SetProperty(ref _dispatchPhoneNr, value);
    }

    public ObservableCollection<MessageGroup>? Messages { get; set; } = new ObservableCollection<MessageGroup>();

    /// <summary>
    /// True when any group holds a message with Outgoing set and Confirmed false; a null Messages
    /// gives false.
    /// </summary>
    public bool AnyUnconfirmedMessages => Messages?.Any(i => i.Any(m => m.Confirmed == false && m.Outgoing)) ?? false;

    /// <summary>
    /// ExecuteLoadItemsCommand catches its own exceptions, so IsRefreshing is cleared even when
    /// loading fails, which stops the refresh indicator.
    /// </summary>
    public ICommand LoadItemsCommand => new AsyncRelayCommand(async () =>
    {
        await ExecuteLoadItemsCommand();
        IsRefreshing = false;
    });

    public ICommand SendCommand => new Command(ExecuteSendCommand);

    public ICommand CallDispatchCommand => new Command(ExecuteCallDispatchCommand);

    /// <summary>
    /// Waits 250 ms before sending the scroll request to the view.
    /// </summary>
    public ICommand ScrollToBottomCommand => new AsyncRelayCommand(async () =>
    {
        await Task.Delay(250);
        ScrollToBottom();
    });

    public ICommand ConfirmAllMessagesCommand => new AsyncRelayCommand(async () => { await ExecuteConfirmAllMessagesCommand(); });

    public MessagesViewModel()
    {
        Title = Util.GetLocalized("Messages_Text_Title");

        // Both handlers are subscribed to shared, long-lived sources as soon as the view model is
        // built.
        NotificationManager.NotificationReceived += Message_NotificationReceived;
        ServerProxy.DataContainer.FreeTextMessages.ListChanged += FreeTextMessages_ListChanged;
    }

    private void FreeTextMessages_ListChanged(object? sender, ListChangedEventArgs e)
    {
        // Only additions and edits rebuild the list; removals and resets leave Messages unchanged.
        if (e.ListChangedType == ListChangedType.ItemAdded
            || e.ListChangedType == ListChangedType.ItemChanged)
        {
            LoadItems();
            OnPropertyChanged(nameof(AnyUnconfirmedMessages));
            ScrollToBottom();
        }
    }

    private void Message_NotificationReceived(object? sender, EventArgs e)
    {
        IsBusy = true;
        ScrollToBottom();
    }

    internal void OnAppearing()
	{
        IsBusy = true;
        try
        {
            Office office = ServerProxy.DataContainer.Offices.FirstOrDefault();

            // Empty unless the device can dial and the first office has a non-empty dispatch
            // number; an empty office list also gives an empty string.
            DispatchPhoneNr = PhoneDialer.Default.IsSupported && !String.IsNullOrEmpty(office?.OFF_PhoneNoDispatch) ? office.OFF_PhoneNoDispatch : string.Empty;
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
            DispatchPhoneNr = "";
        }
    }

    private async Task ExecuteLoadItemsCommand()
    {
        try
        {
            IsBusy = true;
            LoadItems();
            ScrollToBottom();
            await ExecuteConfirmAllMessagesCommand();
            IsBusy = false;
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    private void LoadItems()
    {
        // Replaces the whole collection rather than editing it, which is why Messages must be
        // announced as changed. Messages are grouped by the calendar date of FTM_Created, so two
        // messages on one day and one on the next give two groups.
        Messages = new ObservableCollection<MessageGroup>(ServerProxy.DataContainer.FreeTextMessages
            .GroupBy(ftm => ftm.FTM_Created.Date)
            .Select(ftmGroup => new MessageGroup(ftmGroup.Select(mess => new Message(mess)), ftmGroup.Key)));

        OnPropertyChanged(nameof(AnyUnconfirmedMessages));
        OnPropertyChanged(nameof(Messages));
    }

    private void ScrollToBottom() => WeakReferenceMessenger.Default.Send(new ScrollToBottomMessage(true));
    
    private void OpenKeyboardAndScrollToBottom() => WeakReferenceMessenger.Default.Send(new OpenKeyboardAndScrollToBottomMessage(true));

    private void ExecuteSendCommand()
    {
        try
		{
            // Text made only of whitespace is ignored and left in the box.
            if (NewMessageText.Trim().Length == 0) return;

            ResourceStatusLog resourceStatusLog = ServerProxy.DataContainer.LatestResourceStatusLog;

            // Without a latest resource status log nothing is sent and the typed text is kept.
            if (resourceStatusLog != null)
            {
                FreeTextMessage newMessage = new FreeTextMessage
                {
                    FTM_Outgoing = false,
                    OFF_Id = resourceStatusLog.RSL_ACD_OFF_Id,
                    FTM_RES_Id = resourceStatusLog.RSL_RES_Id,
                    FTM_VHC_Id = resourceStatusLog.RSL_VHC_Id,
                    FTM_FirstAndLastName = PersistentData.MOT_VehicleDevice ? PersistentData.VHC_Name : PersistentData.RES_Name,
                    FTM_Text = NewMessageText,
					FTM_Created = ServerProxy.AdjustedTime,
                    AdjustedTimes = ServerProxy.AdjustedTimeExists
                };

                // Adding to the shared list raises ListChanged, which rebuilds Messages so the new
                // message appears before the sync is queued.
                ServerProxy.DataContainer.FreeTextMessages.Add(newMessage);
                ServerProxy.NewDataToSync();

                NewMessageText = string.Empty;

                OpenKeyboardAndScrollToBottom();
            }
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }

    private void ExecuteCallDispatchCommand()
    {
        if (DispatchPhoneNr != null)
            CoreFunctionality.Managers.Dialer.MakeCall(DispatchPhoneNr);
    }

    private async Task ExecuteConfirmAllMessagesCommand()
    {
        try
        {
            // The flattening, confirming and notification cancelling run on a thread-pool thread.
            await Task.Run(() =>
            {
                List<Message> unconfirmedMessages = Messages
                    .SelectMany(
                        mg => mg,
                        (mg, m) => new { mg, m })
                    .Where(a => a.m.Confirmed == false && a.m.Outgoing)
                    .Select(a => a.m)
                    .ToList();

                unconfirmedMessages
                    .ForEach(m =>
                {
                    m.Confirmed = true;
                    // The notification id is the message id offset by 100000000, so FTM_Id 42
                    // cancels notification 100000042.
                    NotificationManager.CancelNotification(m.FTM_Id + 100000000);
                });

                // A sync is queued only when at least one message changed.
                if (unconfirmedMessages.Count > 0)
                    ServerProxy.NewDataToSync();

                OnPropertyChanged(nameof(AnyUnconfirmedMessages));
            });

            // Sent after every confirm pass, even one that changed nothing, setting the
            // new-message count to zero.
            WeakReferenceMessenger.Default.Send(new SystemStatusDataUpdateMessage(new SystemStatus { NewMessages = 0 }));
        }
        catch (Exception ex)
        {
            Util.LogError(ex);
        }
    }
}
