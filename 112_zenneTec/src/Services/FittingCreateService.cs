using System;
using Autodesk.Revit.DB;
using ModPlusAPI;
using ModPlusAPI.Exceptions;

namespace zenneTec.Services
{
    /// <summary>
    /// Сервис создания fitting-ов через Revit API
    /// </summary>
    public class FittingCreateService : BaseService
    {
        /// <summary>
        /// Creates a take-off fitting that connects the branch connector to the main curve
        /// </summary>
        public FamilyInstance CreateTakeoff(Connector branchConnector, MEPCurve mainCurve)
        {
            try
            {
                return Document.Create.NewTakeoffFitting(branchConnector, mainCurve);
            }
            catch (Exception exception)
            {
                // The API exception type and message are included in the user message.
                throw new UserException(Language.GetItem("err12") + ": " + exception.GetType().Name + ": \"" + exception.Message + "\". " + Language.GetItem("err13"), true, false);
            }
        }

        /// <summary>
        /// Пытается создать тройник; возвращает null, если создать его не удалось
        /// </summary>
        public FamilyInstance TryCreateTee(Connector first, Connector second, Connector branch)
        {
            try
            {
                // Unlike CreateTakeoff, failure here is expected and reported as null, so callers
                // can try another way.
                return Document.Create.NewTeeFitting(first, second, branch);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
