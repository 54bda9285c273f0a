/*
 * Progress display contract: one text line plus two independent bars, each set by maximum and
 * current value.
 */
namespace fenlaLor.View.ExcelToView
{
    public interface IProgressWindow
    {
        void SetProgressText(string value);
        void SetFirstProgressMaximum(double value);
        void SetFirstProgressValue(double value);
        void SetSecondProgressMaximum(double value);
        void SetSecondProgressValue(double value);
    }
}
