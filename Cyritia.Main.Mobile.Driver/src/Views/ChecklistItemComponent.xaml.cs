/*
 * Shows one checklist item: the constructor puts the view model into both VM and CLIVM and binds
 * the XAML to it, then VM.Init runs on load.
 */
#pragma warning disable //hide warnings when this file is opened

using System;

namespace Cyritia.Main.Mobile.Driver.Views {
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilation(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    public partial class ChecklistItemComponent : ActionComponent {

        public global::Cyritia.Main.Mobile.Driver.ViewModels.ChecklistItemViewModel CLIVM { get; set; }

        public ChecklistItemComponent(global::Cyritia.Main.Mobile.Driver.ViewModels.ChecklistItemViewModel cliVM) {
            InitializeComponent();
            // VM and CLIVM hold the same instance.
            VM = CLIVM = cliVM;
            BindingContext = VM;

            // Attach the Loaded and Unloaded events
            Loaded += OnLoaded;
            Unloaded += OnUnloaded;
        }

        //Runs when the page loaded
        private async void OnLoaded(object? sender, EventArgs e) {
            // The handler is async void, so Loaded returns before Init finishes.
            await VM.Init();
        }

        private void OnUnloaded(object? sender, EventArgs e) {
            // Once unloaded, a later reload skips Init.
            Loaded -= OnLoaded;
            Unloaded -= OnUnloaded;
        }
    }
}
