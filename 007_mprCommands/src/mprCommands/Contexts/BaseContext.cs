/*
 * Keeps an icon background brush matched to the Revit UI theme. The constructor subscribes to
 * theme changes when a controlled application exists. Each change picks a dark or light brush and
 * asks every ribbon command button to refresh its image.
 */
using System.Windows.Media;
using Autodesk.Revit.UI;
using RenbeRia;
using ModPlusAPI.Mvvm;

namespace mprCommands.Contexts;

public abstract class BaseContext : ObservableObject
{
    private SolidColorBrush _iconsBackground;

    protected BaseContext()
    {
        // Without a controlled application no handler is attached, so the brush changes only when
        // a subclass calls ChangeIconsBackground itself.
        if (ModPlus.UiControlledApplication != null)
            ModPlus.UiControlledApplication.ThemeChanged += (_, _) => ChangeIconsBackground();
    }

    public SolidColorBrush IconsBackground
    {
        get => _iconsBackground;
        private set
        {
            if (Equals(value, _iconsBackground)) return;
            _iconsBackground = value;
            OnPropertyChanged();
        }
    }

    protected void ChangeIconsBackground()
    {
        var isDark = UIThemeManager.CurrentTheme == UITheme.Dark;
        IconsBackground = isDark
            ? (SolidColorBrush)new BrushConverter().ConvertFrom("#3B4552")
            : (SolidColorBrush)new BrushConverter().ConvertFrom("#f4f4f4");

        foreach (var command in App.RibbonManager.AllCommands)
        {
            command.Button.RefreshImage();
        }
    }
}
