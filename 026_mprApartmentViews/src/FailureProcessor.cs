/*
 * Preprocesses Revit transaction failures by deleting each warning whose definition GUID is in a
 * fixed set, leaving errors and other warnings in place, and always lets the transaction continue.
 * One lazily created instance is shared through a static property, and the private constructor
 * blocks other instances.
 */
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace mprApartmentViews;

public class FailureProcessor : IFailuresPreprocessor
{
    private static readonly HashSet<Guid> SuppressedWarnings = new HashSet<Guid>
    {
        new Guid("ec905b6a-064b-48e1-a6c7-51e2cf092490"),
    };

    private FailureProcessor()
    {
    }

    public static FailureProcessor Instance => field ??= new FailureProcessor();

    public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
    {
        foreach (FailureMessageAccessor failure in failuresAccessor.GetFailureMessages())
        {
            FailureDefinitionId id = failure.GetFailureDefinitionId();
            if (failure.GetSeverity() != FailureSeverity.Warning)
                continue;

            if (!SuppressedWarnings.Contains(id.Guid))
                continue;

            failuresAccessor.DeleteWarning(failure);
        }

        return FailureProcessingResult.Continue;
    }
}
