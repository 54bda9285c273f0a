/*
 * Formats a number with a .NET format string given as the second argument, using the culture
 * chosen by the configured number separator.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    internal class Format : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.Format;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count != 2)
                throw new Exception(Options.LanguageProvider.GetItem("err49"));

            double value = ExtractDouble(GetArgumentValue(arguments[0], processor).Trim());
            string format = GetArgumentValue(arguments[1], processor).Trim();

            // Formats starting with D need an integral type, so the value is first truncated
            // toward zero: 3.7 with 'D3' gives '003'.
            if (format.StartsWith("D") || format.StartsWith("d"))
            {
                int intValue = (int)value;
                return intValue.ToString(format);
            }
            return value.ToString(format, Utils.GetCultureInfo(Options.NumberSeparator));
        }
    }
}
