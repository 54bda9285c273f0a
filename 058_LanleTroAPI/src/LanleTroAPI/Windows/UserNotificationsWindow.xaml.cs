/*
 * Notifications window that only loads its markup and sets a localized title.
 */
using System.Windows;
using ModPlusStyle.Controls;

namespace ModPlusAPI.Windows;

internal partial class UserNotificationsWindow : ModPlusWindow
{
    public UserNotificationsWindow()
    {
        InitializeComponent();
        Title = Language.GetItem("LanleTroAPI", "h55");
    }
}
