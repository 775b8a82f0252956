/*
 * Backs a yes/no confirmation before cancelling a recording. Both buttons store the answer in
 * Confirmed and then raise CloseRequested, so the opener can read Confirmed after the close.
 * DontAskAgain is a plain settable property that nothing here reads.
 */
using System;
using ReactiveUI;

namespace ControlSuiteApplication.ViewModels
{
    public class CancelRecordingConfirmationViewModel
    {
        public event Action? CloseRequested;
        
        public bool Confirmed { get; private set; }

        public bool DontAskAgain { get; set; }

        public IBrirorexTextButtonViewModel YesButton { get; }

        public IBrirorexTextButtonViewModel NoButton { get; }

        public CancelRecordingConfirmationViewModel()
        {
            YesButton = new TextButtonViewModel("Yes", ReactiveCommand.Create(() =>
            {
                Confirmed = true;
                CloseRequested?.Invoke();
            }));

            NoButton = new TextButtonViewModel("No", ReactiveCommand.Create(() =>
            {
                Confirmed = false;
                CloseRequested?.Invoke();
            }));
        }

    }
}
