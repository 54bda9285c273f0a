using System.Windows;
using LanleTroStyle.Controls;

namespace LanleTroAPI.Windows;

internal partial class UserNotificationsWindow : LanleTroWindow
{
    public UserNotificationsWindow()
    {
        InitializeComponent();
        // The title is looked up in the localization table under key h55.
        Title = Language.GetItem("LanleTroAPI", "h55");
    }
}
