/*
 * Gives a map page three zoom commands, each of which calls the matching zoom action on the
 * injected CustomMap. It also exposes a separate map view model for binding.
 */
using Microsoft.Maui.Controls;
using Cyritia.Main.Mobile.Driver.Renderers;
using System;
using System.Windows.Input;
using MvvmHelpers;
using CommunityToolkit.Mvvm.Input;

namespace Cyritia.Main.Mobile.Driver.ViewModels
{
    public class MapPageViewModel : BaseViewModel
    {
        CustomMap _map;
        public MapViewViewModel MapVM { get; }
        public ICommand ZoomToCurrentPositionCommand { get; }
        public ICommand ZoomToAllPinsCommand { get; }
        public ICommand ZoomToClosestPinCommand { get; }

        public MapPageViewModel(CustomMap map, MapViewViewModel mapVm)
        {
            this._map = map;
            MapVM = mapVm;

            // The two async commands await the map action inside AsyncRelayCommand.
            ZoomToCurrentPositionCommand = new AsyncRelayCommand(async () => { await _map.ZoomToCurrentPositionAction(); });
            ZoomToAllPinsCommand = new AsyncRelayCommand(async () => { await _map.ZoomToAllPinsAction(); });
            // This one uses a plain Command, so ZoomToClosestPinAction is called without being
            // awaited.
            ZoomToClosestPinCommand = new Command(() => { _map.ZoomToClosestPinAction(); });
        }
    }
}
