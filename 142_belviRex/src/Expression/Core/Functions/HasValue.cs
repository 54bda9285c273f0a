/*
 * Reports whether a parameter has a value. It chooses the source element, target element, project
 * or global reader from the marker the body starts with.
 */
using System;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class HasValue : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.HasValue;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            var sourceBody = body?.Trim() ?? string.Empty;
            // The resolver turns the body into a parameter identifier; a missing resolver or a
            // null identifier raises the same error as an unknown marker.
            var identifier = ParameterIdentifierResolver?.Invoke(sourceBody);
            if (identifier == null)
                throw new Exception(Options.LanguageProvider.GetItem("err55"));

            if (sourceBody.StartsWith("~S_E_P"))
                return Readers.SourceParameterHasValueReader(identifier);
            if (sourceBody.StartsWith("~T_E_P"))
                return Readers.TargetParameterHasValueReader(identifier);
            if (sourceBody.StartsWith("~P_P"))
                return Readers.ProjectParameterHasValueReader(identifier);
            if (sourceBody.StartsWith("~G_P"))
                return Readers.GlobalParameterHasValueReader(identifier);

            throw new Exception(Options.LanguageProvider.GetItem("err55"));
        }
    }
}
