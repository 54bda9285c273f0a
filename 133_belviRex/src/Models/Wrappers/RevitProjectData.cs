using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autodesk.Revit.DB;
using belviRex.Models.Collections;

namespace belviRex.Models.Wrappers
{
    /// <summary>
    /// Информация о проекте Revit для обработки
    /// </summary>
    [SuppressMessage("ReSharper", "CheckNamespace")]
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    internal class RevitProjectData
    {
        /// <summary>
        /// Project parameters are built on the first lookup, while global parameters are wrapped
        /// eagerly in the constructor.
        /// </summary>
        private readonly Lazy<ParameterCollection> _projectParameters;
        private readonly ParameterCollection _globalParameters;

        /// <summary>
        /// Initializes a new instance of the <see cref="RevitProjectData"/> class.
        /// </summary>
        /// <param name="projectInfo">Информация о проекте revit</param>
        /// <param name="globalParameters">Глобальные параметры проекта</param>
        public RevitProjectData(
            ProjectInfo projectInfo,
            IList<GlobalParameter> globalParameters)
        {
            // A null project info or parameter set yields an empty collection instead of failing.
            _projectParameters = new Lazy<ParameterCollection>(() =>
                new ParameterCollection(projectInfo?.Parameters?.OfType<Parameter>() ?? Array.Empty<Parameter>()));

            // Enumerated immediately, so globalParameters must not be null here.
            _globalParameters = new ParameterCollection(
                globalParameters.Select(gp => new GlobalParameterWrapper(gp)));
        }

        /// <summary>
        /// Получить значение параметра проекта revit
        /// </summary>
        /// <param name="parameterIdentifier">Имя параметра</param>
        /// <param name="asValueString">из представления</param>
        /// <returns></returns>
        public string GetProjectParameterValue(string parameterIdentifier, bool asValueString)
        {
            // If the collection yields null for this identifier, the result is null rather than an
            // empty string.
            return GetProjectParameter(parameterIdentifier).ReadValue(asValueString);
        }

        /// <summary>
        /// Получить значение глобального параметра revit
        /// </summary>
        /// <param name="parameterIdentifier">Имя параметра</param>
        /// <param name="asValueString">из представления</param>
        /// <returns></returns>
        public string GetGlobalParameterValue(string parameterIdentifier, bool asValueString)
        {
            return GetGlobalParameter(parameterIdentifier).ReadValue(asValueString);
        }

        /// <summary>
        /// Получить параметр проекта revit
        /// </summary>
        /// <param name="parameterIdentifier">Имя параметра</param>
        public IParameter GetProjectParameter(string parameterIdentifier)
        {
            return _projectParameters.Value[parameterIdentifier];
        }

        /// <summary>
        /// Получить глобальный параметр revit
        /// </summary>
        /// <param name="parameterIdentifier">Имя параметра</param>
        public IParameter GetGlobalParameter(string parameterIdentifier)
        {
            return _globalParameters[parameterIdentifier];
        }
    }
}
