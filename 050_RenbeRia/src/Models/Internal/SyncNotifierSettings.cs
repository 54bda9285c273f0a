/*
 * Holds the options for checking how long ago synchronization happened, as bindable properties: an
 * on/off switch, a color style, and green, orange and red notifiers, each with an enable flag and
 * an interval in days. Every setter returns early when the value is unchanged. Otherwise it stores
 * the value and raises PropertyChanged with the property's name, so bound views refresh only on
 * real changes. The public read-write properties can be serialized to XML, except the
 * organization-settings flag, which is marked XmlIgnore.
 */
namespace RenbeRia.Models.Internal;

using System.ComponentModel;
using System.Xml.Serialization;
using ModPlusAPI.Mvvm;

/// <summary>Параметры проверки синхронизации</summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public class SyncNotifierSettings : ObservableObject
{
    /// <summary>
    /// Backing fields for the bindable properties. The flags start as false, so every notifier is
    /// off until it is set.
    /// </summary>
    private bool _notify;
    private bool _vividColors;
    private bool _useGreenNotifier;
    private bool _useOrangeNotifier;
    private bool _useRedNotifier;
    /// <summary>
    /// Default intervals grow from 15 to 30 to 60 days, green to red. The setters accept any int,
    /// including zero or negative, and keep no order among the three.
    /// </summary>
    private int _greenNotifierInterval = 15;
    private int _orangeNotifierInterval = 30;
    private int _redNotifierInterval = 60;

    /// <summary>Used in settings Default values</summary>
    [XmlIgnore]
    public bool IsSetByOrganizationSettings { get; set; }

    /// <summary>Проверять давность синхронизации</summary>
    public bool Notify
    {
        get => _notify;
        set
        {
            // This equality guard stops a redundant PropertyChanged. For example, a two-way
            // binding that writes back the same value does not notify again.
            if (_notify == value)
                return;

            _notify = value;
            // nameof keeps the event name equal to the property name, which is what bindings match
            // against.
            OnPropertyChanged(nameof(Notify));
        }
    }

    /// <summary>Цвета концентратора яркие</summary>
    public bool VividColors
    {
        get => _vividColors;
        set
        {
            if (_vividColors == value)
                return;

            _vividColors = value;
            OnPropertyChanged(nameof(VividColors));
        }
    }

    /// <summary>Использовать зелёную подсказку</summary>
    public bool UseGreenNotifier
    {
        get => _useGreenNotifier;
        set
        {
            if (_useGreenNotifier == value)
                return;
            _useGreenNotifier = value;
            OnPropertyChanged(nameof(UseGreenNotifier));
        }
    }

    /// <summary>Интервал зелёной подсказки (в днях)</summary>
    public int GreenNotifierInterval
    {
        get => _greenNotifierInterval;
        set
        {
            if (_greenNotifierInterval == value)
                return;
            _greenNotifierInterval = value;
            OnPropertyChanged(nameof(GreenNotifierInterval));
        }
    }

    /// <summary>Использовать оранжевую подсказку</summary>
    public bool UseOrangeNotifier
    {
        get => _useOrangeNotifier;
        set
        {
            if (_useOrangeNotifier == value)
                return;
            _useOrangeNotifier = value;
            OnPropertyChanged(nameof(UseOrangeNotifier));
        }
    }

    /// <summary>Интервал оранжевой подсказки (в днях)</summary>
    public int OrangeNotifierInterval
    {
        get => _orangeNotifierInterval;
        set
        {
            if (_orangeNotifierInterval == value)
                return;
            _orangeNotifierInterval = value;
            OnPropertyChanged(nameof(OrangeNotifierInterval));
        }
    }

    /// <summary>Использовать красную подсказку</summary>
    public bool UseRedNotifier
    {
        get => _useRedNotifier;
        set
        {
            if (_useRedNotifier == value)
                return;
            _useRedNotifier = value;
            OnPropertyChanged(nameof(UseRedNotifier));
        }
    }

    /// <summary>Интервал красной подсказки (в днях)</summary>
    public int RedNotifierInterval
    {
        get => _redNotifierInterval;
        set
        {
            // Same guard as the other setters: setting 60 when the value is already 60 changes
            // nothing and raises no event.
            if (_redNotifierInterval == value)
                return;
            _redNotifierInterval = value;
            OnPropertyChanged(nameof(RedNotifierInterval));
        }
    }
}
