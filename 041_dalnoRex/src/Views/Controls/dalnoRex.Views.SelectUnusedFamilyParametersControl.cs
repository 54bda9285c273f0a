/*
 * Code-behind for a grid of family parameters with removal status. It styles and localizes its
 * resources, copies a checkbox change to every selected row, and writes the whole list as a text
 * report opened in Notepad.
 */
namespace dalnoRex.Views.Controls;

using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Models.ParameterModels.Editor;
using ModPlusAPI;
using ModPlusAPI.IO;
using ModPlusAPI.Windows.Helpers;

/// <summary>
/// Логика взаимодействия для SelectUnusedFamilyParametersControl.xaml
/// </summary>
public partial class SelectUnusedFamilyParametersControl : UserControl
{
    public SelectUnusedFamilyParametersControl()
    {
        InitializeComponent();
        WindowHelpers.ChangeStyleForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources);
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangCommon");
        Language.SetLanguageProviderForResourceDictionary(Resources, "LangApi");
    }

    /// <summary>
    /// Checking affects all selected rows, but only those whose CanRemoved is true become checked.
    /// Unchecking, below, clears every selected row regardless.
    /// </summary>
    private void IsChecked_OnChecked(object sender, RoutedEventArgs e)
    {
        foreach (var fpr in DgParameters.SelectedItems.OfType<FamilyParameterRemoveStatus>().Where(p => p.CanRemoved))
        {
            fpr.IsChecked = true;
        }
    }

    private void IsChecked_OnUnchecked(object sender, RoutedEventArgs e)
    {
        foreach (var fpr in DgParameters.SelectedItems.OfType<FamilyParameterRemoveStatus>())
        {
            fpr.IsChecked = false;
        }
    }

    /// <summary>
    /// Builds a two-column text report. Each parameter's numbered label, with its GUID in brackets
    /// when shared, is followed by its UsedIn entries one per line, or by a dash when UsedIn is
    /// empty.
    /// </summary>
    private void OpenInNotepad_OnClick(object sender, RoutedEventArgs e)
    {
        var resultText = new StringBuilder();
        var i = 1;
        var parameters = DgParameters.Items.OfType<FamilyParameterRemoveStatus>().ToList();

        // The first pass keeps the longest label length. Adding four gives the second column's
        // start; for example, a longest label of 20 characters puts it at position 24.
        var defMaxLength = 0;
        foreach (var parameter in parameters)
        {
            var defText = parameter.Parameter.IsShared
                ? $"{i}. {parameter.Name} [{parameter.Parameter.Guid}]"
                : $"{i}. {parameter.Name}";
            if (defText.Length > defMaxLength)
                defMaxLength = defText.Length;
        }

        defMaxLength += 4;
        foreach (var parameter in parameters)
        {
            var defText = parameter.Parameter.IsShared
                ? $"{i}. {parameter.Name} [{parameter.Parameter.Guid}]"
                : $"{i}. {parameter.Name}";
            if (parameter.UsedIn.Count == 0)
            {
                resultText.AppendLine(defText.PadRight(defMaxLength) + "-");
            }
            else
            {
                // Later UsedIn entries are padded with blanks to the same width so they line up
                // under the first one.
                for (var j = 0; j < parameter.UsedIn.Count; j++)
                {
                    var line = j == 0
                        ? defText.PadRight(defMaxLength) + parameter.UsedIn[j]
                        : string.Empty.PadRight(defMaxLength) + parameter.UsedIn[j];
                    resultText.AppendLine(line);
                }
            }

            i++;
        }

        resultText.ToString().ShowTextWithNotepad();
    }
}
