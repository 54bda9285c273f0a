/*
 * Reports whether a parameter exists. It chooses the source element, target element, project or
 * global reader from the marker the body starts with.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Has : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Has;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var sourceBody = body?.Trim() ?? string.Empty;
            // The resolver turns the body into a parameter identifier; a missing resolver or a
            // null identifier raises the same error as an unknown marker.
            var identifier = ParameterIdentifierResolver?.Invoke(sourceBody);
            if (identifier == null)
                throw new Exception(Options.LanguageProvider.GetItem("err55"));

            if (sourceBody.StartsWith("~S_E_P"))
                return Readers.SourceParameterExistsReader(identifier);
            if (sourceBody.StartsWith("~T_E_P"))
                return Readers.TargetParameterExistsReader(identifier);
            if (sourceBody.StartsWith("~P_P"))
                return Readers.ProjectParameterExistsReader(identifier);
            if (sourceBody.StartsWith("~G_P"))
                return Readers.GlobalParameterExistsReader(identifier);

            throw new Exception(Options.LanguageProvider.GetItem("err55"));
        }
    }
}
