/*
 * Wraps one formula expression line from the shared expression engine, adds this formula's write
 * options, and turns failures into a validity flag instead of exceptions. The constructor stores
 * the options and immediately runs the base initialization. Validate can later run a trial
 * evaluation. Both steps catch any exception and store its message in InvalidMessage after passing
 * it through Utils.GetWithVisibleListSeparator.
 */
namespace belviRex.Formula;

using global::Expression.Core.Enums;
using global::Expression.Core.Expression;

internal class Expression : ExpressionBase
{
    public Expression(string value, ExpressionOptions options, bool writeEmpty, bool diassociate, bool hasSourceElement, bool writePlayResults) : base(value, options, hasSourceElement, writePlayResults)
    {
        WriteEmpty = writeEmpty;
        Diassociate = diassociate;
        // Runs after WriteEmpty and Diassociate are assigned, so base initialization sees them. A
        // failure here leaves IsValid false rather than making the constructor throw.
        Initialize();
    }

    public bool WriteEmpty { get; }

    public bool Diassociate { get; }

    public bool IsValid { get; private set; }

    public string? InvalidMessage { get; private set; }

    public void Validate()
    {
        try
        {
            // Stub readers answer every lookup with fixed values: numbers as "1.0", existence and
            // has-value checks as true, mirroring as false, and an upward orientation. The
            // expression can therefore be evaluated without a real element, document or
            // spreadsheet, so only errors in the expression itself surface.
            var readers = new Readers
            {
                SourceParameterValueReader = (_, _) => "1.0",
                TargetParameterValueReader = (_, _) => "1.0",
                ProjectParameterValueReader = (_, _) => "1.0",
                GlobalParameterValueReader = (_, _) => "1.0",
                SourceParameterHasValueReader = _ => "TRUE_VALUE",
                TargetParameterHasValueReader = _ => "TRUE_VALUE",
                ProjectParameterHasValueReader = _ => "TRUE_VALUE",
                GlobalParameterHasValueReader = _ => "TRUE_VALUE",
                SourceParameterExistsReader = _ => "TRUE_VALUE",
                TargetParameterExistsReader = _ => "TRUE_VALUE",
                ProjectParameterExistsReader = _ => "TRUE_VALUE",
                GlobalParameterExistsReader = _ => "TRUE_VALUE",
                SourceFamilyInstanceMirrored = () => "FALSE_VALUE",
                TargetFamilyInstanceMirrored = () => "FALSE_VALUE",
                SourceFamilyInstanceOrientation = _ => (0, 0, 1),
                TargetFamilyInstanceOrientation = _ => (0, 0, 1),
                TargetElementZ = _ => 15.0,
                SourceElementZ = _ => 15.0,
                TargetElementAxisAngle = () => 90.0,
                DocumentTitleReader = () => "test",
                CurrentViewParameterValueReader = _ => "test",
                ExcelCellValueReader = _ => "test",
                ExcelConditionCellValueReader = (_, _, _) => "test",
                ExcelLineValuesReader = (_, _, _, _) => ["1"]
            };
            // The result is discarded; reaching the next line without an exception is what marks
            // the expression valid.
            GetResult(readers, isValidation: true);
            IsValid = true;
        }
        catch (Exception exception)
        {
            InvalidMessage = Utils.GetWithVisibleListSeparator(exception.Message);
            IsValid = false;
        }
    }

    private void Initialize()
    {
        try
        {
            BaseInitialize();
            IsValid = true;
        }
        catch (Exception exception)
        {
            IsValid = false;
            InvalidMessage = Utils.GetWithVisibleListSeparator(exception.Message);
        }
    }
}
