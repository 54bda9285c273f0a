/*
 * Tries to make a tap's connector sizes equal the pipe sizes recorded in a mismatch. Fix first
 * writes the sizes straight to the connector. If that throws or does not match, it searches the
 * tap's writable double parameters whose value equals a current size or twice it. Each candidate
 * is set to each required size or twice it until the sizes match. Every write regenerates the
 * document before the check.
 */
using System;
using System.Linq;
using Autodesk.Revit.DB;
using zenneTec.Models;
using zenneTec.Utils;

namespace zenneTec.Services
{
    public class TapSizeFixService : BaseService
    {
        public bool Fix(TapSizeMismatch mismatch)
        {
            if (!(Document.GetElement(mismatch.TapId) is FamilyInstance tap))
                return false;

            var requiredSizes = mismatch.PipeSizes;
            // With no pipe sizes there is nothing to match, so the tap is left untouched and false
            // is returned.
            if (requiredSizes.Length == 0)
                return false;

            return TryWriteToConnector(mismatch, requiredSizes) || TryPickFamilyParameter(tap, mismatch, requiredSizes);
        }

        private bool TryWriteToConnector(TapSizeMismatch mismatch, double[] requiredSizes)
        {
            var connector = mismatch.TapConnector;
            if (connector is null)
                return false;

            try
            {
                // A round connector takes only the first value as its radius. Other shapes take
                // the first two as width and height, so a one-element array throws here and the
                // catch returns false.
                if (connector.Shape == ConnectorProfileType.Round)
                {
                    connector.Radius = requiredSizes[0];
                }
                else
                {
                    connector.Width = requiredSizes[0];
                    connector.Height = requiredSizes[1];
                }

                Document.Regenerate();
            }
            catch
            {
                return false;
            }

            // A write that raised no exception still returns false unless HasRequiredSize matches.
            return HasRequiredSize(mismatch, requiredSizes);
        }

        private bool TryPickFamilyParameter(FamilyInstance tap, TapSizeMismatch mismatch, double[] requiredSizes)
        {
            var currentSizes = mismatch.TapSizes;
            if (currentSizes.Length == 0)
                return false;

            var candidates = tap.Parameters.OfType<Parameter>()
                .Where(p => !p.IsReadOnly && p.StorageType == StorageType.Double)
                .Where(p => currentSizes.Any(size => IsSizeOrDiameter(p.AsDouble(), size)))
                .ToList();

            foreach (var parameter in candidates)
            {
                var originalValue = parameter.AsDouble();
                foreach (var requiredSize in requiredSizes)
                {
                    if (TrySetValue(parameter, requiredSize) && HasRequiredSize(mismatch, requiredSizes))
                        return true;

                    // The doubled attempt covers a parameter that holds twice the connector value,
                    // as a diameter does for a radius.
                    if (TrySetValue(parameter, requiredSize * 2.0) && HasRequiredSize(mismatch, requiredSizes))
                        return true;
                }

                // When no attempt matched, the parameter is set back to its original value before
                // the next candidate is tried.
                TrySetValue(parameter, originalValue);
            }

            return false;
        }

        private static bool IsSizeOrDiameter(double parameterValue, double connectorSize) =>
            Math.Abs(parameterValue - connectorSize) < 0.000001 ||
            Math.Abs(parameterValue - (connectorSize * 2.0)) < 0.000001;

        private static bool HasRequiredSize(TapSizeMismatch mismatch, double[] requiredSizes) =>
            ConnectorUtils.AreSizesEqual(mismatch.TapSizes, requiredSizes);

        private bool TrySetValue(Parameter parameter, double value)
        {
            try
            {
                parameter.Set(value);
                Document.Regenerate();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
