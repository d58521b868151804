/*
 * Shows one checklist question, either yes/no or free text, as a required action component. The
 * Yes and No switches exclude each other and feed BoolAnswer, and text feeds StringAnswer. Both
 * write the answer straight into the GeneralQuery, set IsDirty only for a real answer, and
 * refresh. Display, validation and saving all depend on Storage.QueryPermission. Saving a scan
 * query adds an answer to the data container; saving any other query fills the shipment query.
 */
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.CoreFunctionality.Managers;
using Cyritia.Main.Mobile.Driver.Messages;
using Cyritia.Main.Mobile.Driver.Models;
using Cyritia.Main.Mobile.Driver.Services;
using Cyritia.Main.Mobile.SyncData;

namespace Cyritia.Main.Mobile.Driver.ViewModels;

public class ChecklistItemViewModel : ActionComponentViewModel
{
    private bool? _boolAnswer;
    private bool _yesAnswer;
    private bool _noAnswer;
    private string _stringAnswer;
    public GeneralQuery Query { get; set; }

    public bool IsBool => Query.IsBoolAnswer;

    public bool? BoolAnswer
    {
        get => _boolAnswer;
        set => SetProperty(ref _boolAnswer, value, () => SetAnswer(value));
    }

    public bool YesAnswer
    {
        get => _yesAnswer;
        // Turning Yes on clears No and answers true. Turning it off while No is also off resets
        // the answer to null. Example: Yes on, then off, gives BoolAnswer null.
        set => SetProperty(ref _yesAnswer, value, () =>
        {
            if (value)
            {
                NoAnswer = false;
                BoolAnswer = true;
            }
            else if (!NoAnswer) BoolAnswer = null;
        });
    }

    public bool NoAnswer
    {
        get => _noAnswer;
        set => SetProperty(ref _noAnswer, value, () =>
        {
            if (value)
            {
                YesAnswer = false;
                BoolAnswer = false;
            }
            else if (!YesAnswer) BoolAnswer = null;
        });
    }

    public string StringAnswer
    {
        get => _stringAnswer;
        // Null text is stored as an empty string, so the query never holds null from here.
        set => SetProperty(ref _stringAnswer, value, () => SetAnswer(value ?? ""));
    }

    public enum AnswerType
    {
        None,
        Bool,
        String
    };

    AnswerType Kind => IsBool ? AnswerType.Bool : AnswerType.String;

    public void SetAnswer(bool? value)
    {
        // Each overload throws when called on the other kind of question, so only the matching
        // property may call it.
        if (Kind != AnswerType.Bool)
        {
            throw new InvalidOperationException("Cannot set bool answer on non-bool question");
        }

        Query.BoolAnswer = value;
        IsDirty = value is not null;
        Refresh();
    }

    public void SetAnswer(string value)
    {
        if (Kind != AnswerType.String)
        {
            throw new InvalidOperationException("Cannot set non-string answer on string question");
        }

        Query.StringAnswer = value;
        // A blank answer leaves the item clean, so typing spaces doesn't count as answering.
        IsDirty = !string.IsNullOrWhiteSpace(value);
        Refresh();
    }

    public Color Background => Util.GetActionComponentHighlightColor(true, IsReady);
    public ChecklistItemViewModel(GeneralQuery query)
    {
        Level = 2;
        Query = query;
        IsRequired = true;
        OnSave = new AsyncRelayCommand(OnSaveCommand);
        OnLoadedItems = OnItemsLoaded;
        WeakReferenceMessenger.Default.Send(new LoadedActionComponentMessage(this));
    }

    protected override bool Validate()
    {
        if (!Storage.QueryPermission)
            return true;
        // A yes/no question needs Yes or No chosen. A text question needs non-blank text.
        return (Kind is AnswerType.Bool ? Query.BoolAnswer is not null : !string.IsNullOrWhiteSpace(Query.StringAnswer))
            && base.Validate();
    }

    protected override bool ShouldShow()
    {
        return Storage.QueryPermission;
    }

    public override void Refresh()
    {
        base.Refresh();
        OnPropertyChanged(nameof(Background));
    }

    public async Task OnSaveCommand()
    {
        if (!Storage.QueryPermission)
            return;
        if (Query.IsScan)
        {
            ServerProxy.DataContainer.ScanQueryAnswers.Add(await Query.ToQueryAnswer());
        }
        else
        {
            await Query.PopulateShipmentQuery();
        }
        IsDirty = false;
    }

    private void OnItemsLoaded()
    {
        // Calls Init only while the base's _inited flag is still false, then refreshes.
        if (!_inited)
            Init();
        Refresh();
    }
}
