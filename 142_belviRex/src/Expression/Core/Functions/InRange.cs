/*
 * Tests whether a number lies within an inclusive range written as 'low..high' and returns
 * TRUE_VALUE or FALSE_VALUE.
 */
using System;
using System.Collections.Generic;
using Expression.Core.Enums;

namespace Expression.Core.Functions
{
    internal class InRange : FunctionBase
    {
        public override ExpressionFunction ExpressionFunction => ExpressionFunction.InRange;

        public override string Evaluate(string body, Func<string, bool, string> processor)
        {
            List<string> arguments = SplitArguments(body);
            if (arguments.Count != 2) 
                throw new Exception(Options.LanguageProvider.GetItem("err19"));

            string range = GetArgumentValue(arguments[1], processor);
            if (!range.Contains(".."))
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err20"), range));

            // Bounds are not reordered, so 5 in '1..10' is true but 5 in '10..1' is false; only
            // the first two pieces of the split are used.
            string[] arrRange = range.Split(new[] { ".." }, StringSplitOptions.None);
            double arg0 = ExtractDouble(GetArgumentValue(arguments[0], processor));
            double arg1 = ExtractDouble(arrRange[0]);
            double arg2 = ExtractDouble(arrRange[1]);
            return arg0 >= arg1 && arg0 <= arg2 ? "TRUE_VALUE" : "FALSE_VALUE";
        }
    }
}
