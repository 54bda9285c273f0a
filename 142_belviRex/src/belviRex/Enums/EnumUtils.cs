/*
 * Extension methods that turn enum values into display text. Expression functions and write-back
 * functions get fixed signature strings from switch statements, and their descriptions come from
 * Language.GetItem keys built from the member name. Selection modes, processing modes and the
 * AndOr relation map to Language items. Each switch throws ArgumentOutOfRangeException for a value
 * it has no case for. A new enum member therefore needs its own case here before it can be shown,
 * and a matching resource key for its description.
 */
namespace belviRex.Enums
{
    using System;
    using ModPlusAPI;

    /// <summary>
    /// Utilities methods for enums
    /// </summary>
    internal static class EnumUtils
    {
        /// <summary>
        /// Возвращает отображаемое имя формулы
        /// </summary>
        /// <param name="function">Функция</param>
        public static string GetDisplayName(this Expression.Core.Enums.ExpressionFunction function)
        {
            // Signatures are literal strings, not localized and not derived from the member name,
            // so their casing and argument lists can differ from ToString (Cv shows as CV(cell),
            // CcMin as CCMin(c,r1..r2)). Every declared ExpressionFunction member has a case, so
            // the default branch is reached only by an integer cast to the enum that names no
            // member.
            switch (function)
            {
                // Min and Max show the open-ended x,y,...,N list, the only signatures besides And,
                // Or, CvIf and CvOr that use an ellipsis.
                case Expression.Core.Enums.ExpressionFunction.Min:
                    return "Min(x,y,...,N)";
                case Expression.Core.Enums.ExpressionFunction.Max:
                    return "Max(x,y,...,N)";
                case Expression.Core.Enums.ExpressionFunction.Abs:
                    return "Abs(x)";
                case Expression.Core.Enums.ExpressionFunction.Round:
                    return "Round(x)";
                case Expression.Core.Enums.ExpressionFunction.RoundUp:
                    return "RoundUp(x)";
                case Expression.Core.Enums.ExpressionFunction.RoundDown:
                    return "RoundDown(x)";
                case Expression.Core.Enums.ExpressionFunction.Sqrt:
                    return "Sqrt(x)";
                case Expression.Core.Enums.ExpressionFunction.Pow:
                    return "Pow(x,y)";
                // Sin, Cos and Tan show their argument as α, while Asin, Acos and Atan show it as
                // x.
                case Expression.Core.Enums.ExpressionFunction.Sin:
                    return "Sin(α)";
                case Expression.Core.Enums.ExpressionFunction.Cos:
                    return "Cos(α)";
                case Expression.Core.Enums.ExpressionFunction.Tan:
                    return "Tan(α)";
                case Expression.Core.Enums.ExpressionFunction.Asin:
                    return "Asin(x)";
                case Expression.Core.Enums.ExpressionFunction.Acos:
                    return "Acos(x)";
                case Expression.Core.Enums.ExpressionFunction.Atan:
                    return "Atan(x)";
                // Log is shown with a comma between its two arguments, like the other two-argument
                // functions here.
                case Expression.Core.Enums.ExpressionFunction.Log:
                    return "Log(x,y)";
                case Expression.Core.Enums.ExpressionFunction.Ln:
                    return "Ln(x)";
                case Expression.Core.Enums.ExpressionFunction.Exp:
                    return "Exp(x)";
                case Expression.Core.Enums.ExpressionFunction.Pi:
                    return "PI()";
                case Expression.Core.Enums.ExpressionFunction.If:
                    return "If(c,true,false)";
                case Expression.Core.Enums.ExpressionFunction.And:
                    return "And(c1,c2,...,cN)";
                case Expression.Core.Enums.ExpressionFunction.Or:
                    return "Or(c1,c2,...,cN)";
                // InRange takes its bounds as a single min..max argument written with two dots.
                case Expression.Core.Enums.ExpressionFunction.InRange:
                    return "InRange(x,min..max)";
                case Expression.Core.Enums.ExpressionFunction.Has:
                    return "Has(p)";
                // FirstTrue is the only signature here that pairs condition and value with a colon
                // and separates pairs with semicolons, ending with a lone fallback value v.
                case Expression.Core.Enums.ExpressionFunction.FirstTrue:
                    return "FirstTrue(c1:v1;c2:v2;...cN:vN;v)";
                case Expression.Core.Enums.ExpressionFunction.ToUpper:
                    return "ToUpper(s)";
                case Expression.Core.Enums.ExpressionFunction.ToLower:
                    return "ToLower(s)";
                case Expression.Core.Enums.ExpressionFunction.LStr:
                    return "LStr(s,l)";
                case Expression.Core.Enums.ExpressionFunction.RStr:
                    return "RStr(s,l)";
                case Expression.Core.Enums.ExpressionFunction.SStr:
                    return "SStr(s,i,l)";
                // TMirrored and SMirrored take no arguments, as do PI, DocTitle, the four Z
                // functions and GIndex.
                case Expression.Core.Enums.ExpressionFunction.TMirrored:
                    return "TMirrored()";
                case Expression.Core.Enums.ExpressionFunction.SMirrored:
                    return "SMirrored()";
                case Expression.Core.Enums.ExpressionFunction.IsVertical:
                    return "IsVertical(a)";
                case Expression.Core.Enums.ExpressionFunction.IsHorizontal:
                    return "IsHorizontal(a)";
                case Expression.Core.Enums.ExpressionFunction.StrLen:
                    return "StrLen(s)";
                case Expression.Core.Enums.ExpressionFunction.StrIndex:
                    return "StrIndex(s1,s2)";
                case Expression.Core.Enums.ExpressionFunction.LStrIndex:
                    return "LStrIndex(s1,s2)";
                case Expression.Core.Enums.ExpressionFunction.Count:
                    return "Count(s1,s2)";
                case Expression.Core.Enums.ExpressionFunction.ValueStr:
                    return "ValueStr(p)";
                case Expression.Core.Enums.ExpressionFunction.EIndex:
                    return "EIndex(i)";
                case Expression.Core.Enums.ExpressionFunction.Replace:
                    return "Replace(s,s1,s2)";
                // In both regex functions the pattern argument s1 is shown inside double quotes,
                // which are escaped in the C# literal.
                case Expression.Core.Enums.ExpressionFunction.RgxReplace:
                    return "RgxReplace(s,\"s1\",s2)";
                case Expression.Core.Enums.ExpressionFunction.RgxMatch:
                    return "RgxMatch(s,\"s1\")";
                case Expression.Core.Enums.ExpressionFunction.Format:
                    return "Format(x,f)";
                // Cv is displayed with an upper-case CV and with the argument named cell rather
                // than c.
                case Expression.Core.Enums.ExpressionFunction.Cv:
                    return "CV(cell)";
                case Expression.Core.Enums.ExpressionFunction.Not:
                    return "Not(c)";
                case Expression.Core.Enums.ExpressionFunction.Distinct:
                    return "Distinct(s1,s2)";
                
                #region 3.0
                
                // CvIf and CvOr also use the upper-case CV prefix, and their last argument r
                // follows the list of conditions.
                case Expression.Core.Enums.ExpressionFunction.CvIf:
                    return "CVIf(c1,c2,...,cN,r)";
                case Expression.Core.Enums.ExpressionFunction.CvOr:
                    return "CVOr(c1,c2,...,cN,r)";
                case Expression.Core.Enums.ExpressionFunction.HasValue:
                    return "HasValue(p)";
                
                #endregion
                #region 5.2

                case Expression.Core.Enums.ExpressionFunction.DocTitle:
                    return "DocTitle()";

                #endregion
                #region 5.3

                case Expression.Core.Enums.ExpressionFunction.GetCurrentViewParameter:
                    return "GetCurrentViewParameter(p)";
                case Expression.Core.Enums.ExpressionFunction.TargetBottomZ:
                    return "TargetBottomZ()";
                case Expression.Core.Enums.ExpressionFunction.TargetTopZ:
                    return "TargetTopZ()";
                case Expression.Core.Enums.ExpressionFunction.SourceBottomZ:
                    return "SourceBottomZ()";
                case Expression.Core.Enums.ExpressionFunction.SourceTopZ:
                    return "SourceTopZ()";
                // Each of the six orientation functions takes one argument a, in the same form for
                // the source and target variants.
                case Expression.Core.Enums.ExpressionFunction.SourceHandOrientation:
                    return "SourceHandOrientation(a)";
                case Expression.Core.Enums.ExpressionFunction.SourceFacingOrientation:
                    return "SourceFacingOrientation(a)";
                case Expression.Core.Enums.ExpressionFunction.SourceUpOrientation:
                    return "SourceUpOrientation(a)";
                case Expression.Core.Enums.ExpressionFunction.TargetHandOrientation:
                    return "TargetHandOrientation(a)";
                case Expression.Core.Enums.ExpressionFunction.TargetFacingOrientation:
                    return "TargetFacingOrientation(a)";
                case Expression.Core.Enums.ExpressionFunction.TargetUpOrientation:
                    return "TargetUpOrientation(a)";
                // The group functions take an expression e, except that GCount takes s|t and GJoin
                // adds s and f after e.
                case Expression.Core.Enums.ExpressionFunction.GSum:
                    return "GSum(e)";
                case Expression.Core.Enums.ExpressionFunction.GCount:
                    return "GCount(s|t)";
                case Expression.Core.Enums.ExpressionFunction.GJoin:
                    return "GJoin(e,s,f)";
                case Expression.Core.Enums.ExpressionFunction.GMin:
                    return "GMin(e)";
                case Expression.Core.Enums.ExpressionFunction.GMax:
                    return "GMax(e)";
                case Expression.Core.Enums.ExpressionFunction.GAvg:
                    return "GAvg(e)";
                case Expression.Core.Enums.ExpressionFunction.GIndex:
                    return "GIndex()";
                
                #endregion
                #region 5.5

                // Ranges(s,d) shares its s,d argument pair with Item, FindItem, ItemIndex and List
                // further down.
                case Expression.Core.Enums.ExpressionFunction.Ranges:
                    return "Ranges(s,d)";

                #endregion
                #region 5.5 lookup functions.

                // The lookup functions use upper-case CC or CR prefixes: CC variants take c
                // followed by r1..r2, and CR variants take r followed by c1..c2.
                case Expression.Core.Enums.ExpressionFunction.CcMin:
                    return "CCMin(c,r1..r2)";
                case Expression.Core.Enums.ExpressionFunction.CcMax:
                    return "CCMax(c,r1..r2)";
                case Expression.Core.Enums.ExpressionFunction.CrMin:
                    return "CRMin(r,c1..c2)";
                case Expression.Core.Enums.ExpressionFunction.CrMax:
                    return "CRMax(r,c1..c2)";
                case Expression.Core.Enums.ExpressionFunction.Item:
                    return "Item(s,d,i)";
                case Expression.Core.Enums.ExpressionFunction.FindItem:
                    return "FindItem(s,d,t)";
                case Expression.Core.Enums.ExpressionFunction.ItemIndex:
                    return "ItemIndex(s,d,t)";
                case Expression.Core.Enums.ExpressionFunction.Trim:
                    return "Trim(s)";
                case Expression.Core.Enums.ExpressionFunction.List:
                    return "List(s,d)";
                case Expression.Core.Enums.ExpressionFunction.CcList:
                    return "CCList(c,r1..r2)";
                case Expression.Core.Enums.ExpressionFunction.CrList:
                    return "CRList(r,c1..c2)";
                    
                #endregion

                // Reached only by a value outside the declared members, and the exception carries
                // that value.
                default:
                    throw new ArgumentOutOfRangeException(nameof(function), function, null);
            }
        }

        /// <summary>
        /// Возвращает описание формулы
        /// </summary>
        /// <param name="function">Функция</param>
        public static string GetDescription(this Expression.Core.Enums.ExpressionFunction function)
        {
            // Builds the resource key from the lower-cased member name with a d- prefix and
            // returns whatever Language.GetItem yields for it, e.g. RgxReplace gives d-rgxreplace
            // and CcList gives d-cclist. Renaming an enum member changes its key, so the resource
            // entry has to be renamed with it.
            return Language.GetItem("d-" + function.ToString().ToLower());
        }

        /// <summary>
        /// Возвращает отображаемое имя формулы записи значения
        /// </summary>
        /// <param name="function">Функция</param>
        public static string GetDisplayName(this Expression.Core.Enums.WriteBackFunction function)
        {
            // Write-back signatures follow the same fixed-string rule, using upper-case names and
            // showing the parameter as @[p]. All seven members have a case.
            switch (function)
            {
                case Expression.Core.Enums.WriteBackFunction.Avg:
                    return "AVG(@[p])";
                case Expression.Core.Enums.WriteBackFunction.First:
                    return "FIRST(@[p],s)";
                case Expression.Core.Enums.WriteBackFunction.Join:
                    return "JOIN(@[p],d,f)";
                case Expression.Core.Enums.WriteBackFunction.Last:
                    return "LAST(@[p],s)";
                case Expression.Core.Enums.WriteBackFunction.Max:
                    return "MAX(@[p])";
                case Expression.Core.Enums.WriteBackFunction.Min:
                    return "MIN(@[p])";
                case Expression.Core.Enums.WriteBackFunction.Sum:
                    return "SUM(@[p])";
                default:
                    throw new ArgumentOutOfRangeException(nameof(function), function, null);
            }
        }

        /// <summary>
        /// Возвращает описание формулы записи значения
        /// </summary>
        /// <param name="function">Функция</param>
        public static string GetDescription(this Expression.Core.Enums.WriteBackFunction function)
        {
            // The d-wb- prefix keeps write-back keys apart from expression function keys for
            // members that share a name: WriteBackFunction.Max gives d-wb-max, while
            // ExpressionFunction.Max gives d-max.
            return Language.GetItem("d-wb-" + function.ToString().ToLower());
        }

        /// <summary>
        /// Возвращает отображаемое представление соотношения
        /// </summary>
        /// <param name="andOr">Соотношение</param>
        public static string GetDisplayString(this RenbeRia.Enums.AndOr andOr)
        {
            // Only AndOr.And maps to the common and item. Any other value, including one outside
            // the declared members, falls to or instead of throwing as the other methods here do.
            return andOr == RenbeRia.Enums.AndOr.And
                ? ModPlusAPI.Language.GetCommonItem("and")
                : ModPlusAPI.Language.GetCommonItem("or");
        }

        /// <summary>
        /// Возвращает отображаемое имя режима выбора
        /// </summary>
        /// <param name="selectionMode">Режим работы с выбором</param>
        public static string GetDisplayName(this SelectionMode selectionMode)
        {
            // Pick, View, Document and SelectedViews map to the sm1 through sm4 keys in that
            // order, and any other value throws.
            switch (selectionMode)
            {
                case SelectionMode.Pick:
                    return Language.GetItem("sm1");
                case SelectionMode.View:
                    return Language.GetItem("sm2");
                case SelectionMode.Document:
                    return Language.GetItem("sm3");
                case SelectionMode.SelectedViews:
                    return Language.GetItem("sm4");
                default:
                    throw new ArgumentOutOfRangeException(nameof(selectionMode), selectionMode, null);
            }
        }

        /// <summary>
        /// Возвращает отображаемое имя режима работы программы
        /// </summary>
        /// <param name="processingMode">Режим обработки</param>
        public static string GetDisplayName(this ProcessingMode processingMode)
        {
            // Fill is read with Language.GetCommonItem, while Check is read with Language.GetItem.
            switch (processingMode)
            {
                case ProcessingMode.Fill:
                    return Language.GetCommonItem("execute");
                case ProcessingMode.Check:
                    return Language.GetItem("t126");
                default:
                    throw new ArgumentOutOfRangeException(nameof(processingMode), processingMode, null);
            }
        }
    }
}
