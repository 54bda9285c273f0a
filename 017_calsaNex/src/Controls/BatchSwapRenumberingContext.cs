namespace calsaNex.Controls;

using System;
using System.Linq;
using System.Windows.Input;
using calsaNex.Model;
using ModPlusAPI.Mvvm;

/// <summary>
/// Перенумерация группы обменом: листы группы получают номера по своим местам после перестановки
/// </summary>
public class BatchSwapRenumberingContext : ObservableObject
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BatchSwapRenumberingContext"/> class.
    /// </summary>
    /// <param name="closeAction">Закрытие: true - перенумеровать</param>
    /// <param name="group">Группа</param>
    public BatchSwapRenumberingContext(Action<bool> closeAction, BrowserSheetGroup group)
    {
        Group = group;
        AcceptCommand = new RelayCommand(() => closeAction(true));
        CancelCommand = new RelayCommand(() => closeAction(false));
    }

    /// <summary>Группа</summary>
    public BrowserSheetGroup Group { get; }

    /// <summary>Листы группы по порядку</summary>
    public string[] SheetNumbers => Group.SubItems.OfType<BrowserSheet>().Select(s => s.SheetNumber + " - " + s.SheetName).ToArray();

    /// <summary>Перенумеровать</summary>
    public ICommand AcceptCommand { get; }

    /// <summary>Отмена</summary>
    public ICommand CancelCommand { get; }
}
