/*
 * Holds the license banner state for the panel and the settings dialog. CheckRegistration picks
 * exactly one state. A bought function hides both banners. An active trial shows the trial banner
 * with the days left. Otherwise only the no-license banner is shown. Each setter raises its change
 * notification only when the value actually differs.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace mprCommands.Contexts;

public class RegistrationContext : ObservableObject
{
    /// <summary>
    /// Until CheckRegistration runs, both banners are visible at once.
    /// </summary>
    private bool _isVisibleTrialVersionMessage = true;
    private bool _isVisibleNoLicenseMessage = true;
    private int _trialPeriodDaysLeft;

    public bool IsVisibleTrialVersionMessage
    {
        get => _isVisibleTrialVersionMessage;
        private set
        {
            if (value == _isVisibleTrialVersionMessage) return;
            _isVisibleTrialVersionMessage = value;
            OnPropertyChanged("IsVisibleTrialVersionMessage");
        }
    }

    public bool IsVisibleNoLicenseMessage
    {
        get => _isVisibleNoLicenseMessage;
        private set
        {
            if (value == _isVisibleNoLicenseMessage) return;
            _isVisibleNoLicenseMessage = value;
            OnPropertyChanged("IsVisibleNoLicenseMessage");
        }
    }

    public int TrialPeriodDaysLeft
    {
        get => _trialPeriodDaysLeft;
        private set
        {
            if (value == _trialPeriodDaysLeft) return;
            _trialPeriodDaysLeft = value;
            OnPropertyChanged("TrialPeriodDaysLeft");
        }
    }

    public void CheckRegistration()
    {
        if (Registration.IsFunctionBought(ModPlusConnector.Instance))
        {
            IsVisibleTrialVersionMessage = false;
            IsVisibleNoLicenseMessage = false;
            return;
        }

        if (Registration.TestPeriodIsOn(ModPlusConnector.Instance, out var days))
        {
            // The day count is set before the trial banner is shown, so the banner appears with
            // the current number.
            TrialPeriodDaysLeft = days;
            IsVisibleTrialVersionMessage = true;
            IsVisibleNoLicenseMessage = false;
            return;
        }

        // TrialPeriodDaysLeft is not reset here, so it keeps its last value after a trial ends.
        IsVisibleTrialVersionMessage = false;
        IsVisibleNoLicenseMessage = true;
    }
}
