/*
 * Turns the licensing check into three bindable values: whether to show the trial message, whether
 * to show the no-license message, and the days left. The values change only when CheckRegistration
 * is called. Each private setter raises a change only when the new value differs.
 */
namespace mprVisibility.Contexts
{
    using ModPlusAPI;
    using ModPlusAPI.Mvvm;

    public class RegistrationContext : ObservableObject
    {
        private bool isVisibleTrialVersionMessage;
        private bool isVisibleNoLicenseMessage;
        private int trialPeriodDaysLeft;

        public bool IsVisibleTrialVersionMessage
        {
            get => isVisibleTrialVersionMessage;
            private set
            {
                // An equal value returns early, so no redundant PropertyChanged is raised.
                if (value == isVisibleTrialVersionMessage)
                    return;
                isVisibleTrialVersionMessage = value;
                OnPropertyChanged(nameof(IsVisibleTrialVersionMessage));
            }
        }

        public bool IsVisibleNoLicenseMessage
        {
            get => isVisibleNoLicenseMessage;
            private set
            {
                if (value == isVisibleNoLicenseMessage)
                    return;
                isVisibleNoLicenseMessage = value;
                OnPropertyChanged(nameof(IsVisibleNoLicenseMessage));
            }
        }

        public int TrialPeriodDaysLeft
        {
            get => trialPeriodDaysLeft;
            private set
            {
                if (value == trialPeriodDaysLeft)
                    return;
                trialPeriodDaysLeft = value;
                OnPropertyChanged(nameof(TrialPeriodDaysLeft));
            }
        }

        public void CheckRegistration()
        {
            // A bought function hides both messages. Otherwise an active test period stores the
            // days left and shows the trial message, and a lapsed one hides the trial message and
            // shows the no-license message.
            if (Registration.IsFunctionBought(ModPlusConnector.Instance))
            {
                IsVisibleTrialVersionMessage = false;
                IsVisibleNoLicenseMessage = false;
            }
            else
            {
                if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var daysLeft))
                {
                    TrialPeriodDaysLeft = daysLeft;
                    IsVisibleTrialVersionMessage = true;
                }
                else
                {
                    IsVisibleTrialVersionMessage = false;
                    IsVisibleNoLicenseMessage = true;
                }
            }
        }
    }
}
