/*
 * A template-based button that copies Value to the clipboard and reports the result through a
 * notification on the hosting window.
 */
using System.Windows;
using System.Windows.Controls;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusStyle.Controls;

namespace dalnoRex.Views.Controls
{
    /// <summary>
    /// Control button for copying value to clipboard
    /// </summary>
    public class CopyToClipboardControl : Control
    {
        /// <summary>
        /// Identifier for the <see cref="Value"/> dependency property
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register(nameof(Value), typeof(string), typeof(CopyToClipboardControl), new PropertyMetadata(null));

        /// <summary>
        /// Value to copy in control
        /// </summary>
        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        /// <inheritdoc />
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // The template must contain a Button named PART_Button.
            var copyButton = (Button)GetTemplateChild("PART_Button");
            copyButton.ToolTip = Language.GetCommonItem("copy");
            copyButton.Click += (_, _) =>
            {
                try
                {
                    var window = (ModPlusWindow)Window.GetWindow(this);
                    // CopyToClipboard returns whether the copy worked, which selects the copied or
                    // error text. The hosting window must be a ModPlusWindow.
                    window!.ShowNotification(
                        ClipboardUtils.CopyToClipboard(Value)
                            ? Language.GetCommonItem("copied")
                            : Language.GetCommonItem("error"));
                }
                catch
                {
                    // Any exception raised while copying or notifying falls back to showing the
                    // error text.
                    var window = (ModPlusWindow)Window.GetWindow(this);
                    window!.ShowNotification(Language.GetCommonItem("error"));
                }
            };
        }
    }
}
