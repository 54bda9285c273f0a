using System;
using System.Collections.Generic;
using System.Linq;
using Expression.Core.Enums;
using Expression.Core.Expression;

namespace Expression.Core.Functions
{
    /// <summary>
    /// Base for all formula functions; implementations are cached and reused, so per-evaluation
    /// state comes only from SetContext.
    /// </summary>
    internal abstract class FunctionBase
    {
        public abstract ExpressionFunction ExpressionFunction { get; }

        public abstract string Evaluate(
            string body,
            Func<string, bool, string> processor);

        protected ExpressionOptions Options { get; set; }
        protected Readers Readers { get; set; }

        protected IGroupScope GroupScope { get; set; }

        protected Func<string, string> ParameterIdentifierResolver { get; set; }

        public void SetContext(ExpressionOptions options, Readers readers, IGroupScope groupScope, Func<string, string> parameterIdentifierResolver)
        {
            Options = options;
            Readers = readers;
            GroupScope = groupScope;
            ParameterIdentifierResolver = parameterIdentifierResolver;
        }

        /// <summary>
        /// Splits on the separator, then rejoins pieces whose brackets are unbalanced, so
        /// "Max(1,2),3" stays two arguments. Pieces are rejoined with the split character that
        /// was used.
        /// </summary>
        protected List<string> SplitArguments(string body, char splitChar = ',')
        {
            List<string> arguments = body.Split(splitChar).ToList();
            bool needRepeat;
            do
            {
                needRepeat = false;
                for (int i = 0; i < arguments.Count - 1; i++)
                {
                    string combinedArgs = arguments[i];
                    if (Utils.CharCount(combinedArgs, '(') != Utils.CharCount(combinedArgs, ')') ||
                        Utils.CharCount(combinedArgs, '{') != Utils.CharCount(combinedArgs, '}'))
                    {
                        // After merging, scanning restarts from the first piece until every piece
                        // except the last is balanced.
                        arguments[i + 1] = combinedArgs + splitChar + arguments[i + 1];
                        arguments.RemoveAt(i);
                        needRepeat = true;
                        break;
                    }
                }
            } while (needRepeat);

            return arguments;
        }

        protected string GetArgumentValue(string argument, Func<string, bool, string> processor)
        {
            // 1. При обработке аргументов функций следует учесть, что в функции может быть передан
            // строковый литерал как аргумент. Для функций из документации это часто бывает так.
            // Такая строка будет заключена в кавычки, при этом кавычки, являющиеся управляющими 
            // могут быть выражены как "" - двойными кавычками. Для таких случаев сначала следует
            // получить значение из аргумента, а затем убрать из значения кавычки по краям
            // (да, из значения, полученного посредством функции Processor).
            // 2. В качестве аргумента может быть передан любой элемент, например - функция Cv.
            // В этом случае нужно передавать значение элемента "как есть", без удаления кавычек.
            string arg = argument.Trim();
            return Utils.IsStringLiteralArgument(arg)
                ? Utils.GetWithoutEncloseDoubleQuotes(processor(arg, false))
                : processor(argument, false);
        }

        protected string Trim(string value) => value.Trim();

        protected double GetRounded(double value, double step, MidpointRounding rounding = MidpointRounding.ToEven)
        {
            // Both operands go through float, so the quotient has only single precision; the
            // rounded result is then truncated to int and multiplied back: 7.4 with step 0.5 gives
            // 7.5.
            double dividedRounded = Math.Round((float)value / (float)step, rounding);
            var res = (int) dividedRounded;
            return res * step;
        }

        protected string FormatDouble(double value) =>
            value.ToString("0.###############", Utils.GetCultureInfo(Options.NumberSeparator));

        /// <summary>
        /// Arithmetic text is evaluated by NCalc; other text is reduced to its numeric part and
        /// parsed with either ',' or '.' accepted as decimal mark.
        /// </summary>
        protected double ExtractDouble(string value) =>
            Utils.IsArithmeticExpression(value)
            ? GetDoubleFromFormula(value)
            : GetDoubleFromString(Utils.GetNumericString(value, Options.NumberSeparator));

        private double GetDoubleFromFormula(string formula)
        {
            try
            {
                return Convert.ToDouble(EvaluateWithReplaceComma(formula));
            }
            catch
            {
                throw new Exception($"{Options.LanguageProvider.GetItem("err4")} \"{formula}\"");
            }
        }
         
        private double GetDoubleFromString(string value)
        {
            try
            {
                return Convert.ToDouble(value.Replace(',', '.'), System.Globalization.NumberFormatInfo.InvariantInfo);
            }
            catch
            {
                throw new Exception(string.Format(Options.LanguageProvider.GetItem("err23"), value));
            }
        }

        protected object EvaluateWithReplaceComma(string value)
        {
            try
            {
                var evaluator = new NCalc.Expression(value);
                return evaluator.Evaluate();
            }
            catch
            {
                // Retried with commas turned into dots for values written with a comma decimal
                // mark; an error from the retry is not caught here.
                var evaluator = new NCalc.Expression(value.Replace(",", "."));
                return evaluator.Evaluate();
            }
        }
    }
}
