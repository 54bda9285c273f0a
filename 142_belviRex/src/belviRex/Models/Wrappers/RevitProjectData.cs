/*
 * Gives lookup by identifier of a project's information parameters and its global parameters, each
 * held in a ParameterCollection. Project parameters are wrapped lazily on the first lookup, while
 * global parameters are wrapped at once in the constructor. The value getters go through
 * ReadValue, which returns null when no parameter is found and an empty string when the value is
 * null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Models.Collections;
using ModPlusAPI;

namespace belviRex.Models.Wrappers
{
    internal class RevitProjectData
    {
        private readonly Lazy<ParameterCollection> _projectParameters;
        private readonly ParameterCollection _globalParameters;

        public RevitProjectData(ProjectInfo projectInfo, IList<GlobalParameter> globalParameters)
        {
            // A null projectInfo yields an empty collection rather than an exception.
            _projectParameters = new Lazy<ParameterCollection>(() =>
                new ParameterCollection(projectInfo?.Parameters.OfType<Parameter>() ?? Array.Empty<Parameter>()));
            _globalParameters =
                new ParameterCollection(globalParameters.Select(gp => new GlobalParameterWrapper(gp)));
        }

        public string GetProjectParameterValue(
            string parameterIdentifier,
            bool asValueString) => 
            GetProjectParameter(parameterIdentifier).ReadValue(asValueString);

        public string GetGlobalParameterValue(
            string parameterIdentifier, 
            bool asValueString) => 
            GetGlobalParameter(parameterIdentifier).ReadValue(asValueString);

        public IParameter GetProjectParameter(string parameterIdentifier)
        {
            return _projectParameters.Value[parameterIdentifier];
        }

        public IParameter GetGlobalParameter(string parameterIdentifier)
        {
            return _globalParameters[parameterIdentifier];
        }
    }
}
