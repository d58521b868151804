/*
 * Holds the open state, title, subtitle and item list of a menu for binding, plus commands that
 * open, close or toggle it. OpenCommand and CloseCommand do not store the command they are given:
 * each setter wraps it so that running the wrapper also sets IsOpen. The constructor assigns the
 * plain Open and Close commands through these setters.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.ApplicationModel;
using Cyritia.Main.Mobile.Driver.Messages;
using System.Windows.Input;
using Cyritia.Main.Mobile.Driver.CoreFunctionality;
using Cyritia.Main.Mobile.Driver.Models;
using System.Collections.Generic;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class MenuViewModel : BaseViewModel
    {
        private bool _isOpen;
        private string _title = string.Empty;
        private string _subTitle = string.Empty;
        private ICommand? _openCommand;
        private ICommand? _closeCommand;

        public bool IsOpen
        {
            get => _isOpen;
            set
            {
                SetProperty(ref _isOpen, value);
            }
        }

        public string Title
        {
            get => _title;
            set
            {
                SetProperty(ref _title, value);
            }
        }

        public string SubTitle
        {
            get => _subTitle;
            set
            {
                SetProperty(ref _subTitle, value);
            }
        }

        /// <summary>
        /// A plain List raises no change events, so after changing its contents call Refresh to
        /// make bindings read it again.
        /// </summary>
        public List<MenuListModel> Items { get; set; } = new List<MenuListModel>();

        public ICommand Open => new Command(() => IsOpen = true);

        public ICommand Close => new Command(() => IsOpen = false);

        /// <summary>
        /// A null parameter flips the current state, so false becomes true; passing true or false
        /// sets that value directly.
        /// </summary>
        public ICommand Toggle => new Command<bool?>((isOpen) => IsOpen = isOpen ?? !IsOpen);

        public ICommand? OpenCommand
        {
            get => _openCommand;
            set
            {
                // Stores a wrapper instead of the given command: executing it runs the given
                // command with the same parameter, then forces IsOpen to true.
                SetProperty(ref _openCommand, new Command((o) =>
                {
                    value.Execute(o);
                    IsOpen = true;
                }));
            }
        }

        public ICommand? CloseCommand
        {
            get => _closeCommand;
            set
            {
                // Same wrapping as OpenCommand, but the wrapper ends by forcing IsOpen to false.
                SetProperty(ref _closeCommand, new Command((o) =>
                {
                    value.Execute(o);
                    IsOpen = false;
                }));
            }
        }
        /// <summary>
        /// Both properties are still null here, so each receives a wrapper around Open or Close;
        /// executing it sets IsOpen to the same value twice.
        /// </summary>
        public MenuViewModel()
        {
            // Ensure these are always set if not provided
            if (OpenCommand == null)
                OpenCommand = Open;

            if (CloseCommand == null)
                CloseCommand = Close;
        }

        public void Refresh() => OnPropertyChanged(nameof(Items));
    }
}
