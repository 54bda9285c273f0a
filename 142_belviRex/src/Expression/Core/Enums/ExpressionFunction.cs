namespace Expression.Core.Enums
{
    /// <summary>
    /// Function of expression
    /// </summary>
    public enum ExpressionFunction
    {
        /// <summary>
        /// Min(x,y,...,N)
        /// </summary>
        Min,

        /// <summary>
        /// Max(x,y,...,N)
        /// </summary>
        Max,

        /// <summary>
        /// Abs(x)
        /// </summary>
        Abs,

        /// <summary>
        /// Round(x)
        /// </summary>
        Round,

        /// <summary>
        /// RoundUp(x)
        /// </summary>
        RoundUp,

        /// <summary>
        /// RoundDown(x)
        /// </summary>
        RoundDown,
        
        /// <summary>
        /// √x
        /// </summary>
        Sqrt,

        /// <summary>
        /// Pow(x,y)
        /// </summary>
        Pow,
        
        /// <summary>
        /// Sin(a)
        /// </summary>
        Sin,
        
        /// <summary>
        /// Cos(a)
        /// </summary>
        Cos,
        
        /// <summary>
        /// Tan(a)
        /// </summary>
        Tan,
        
        /// <summary>
        /// Asin(a)
        /// </summary>
        Asin,
        
        /// <summary>
        /// Acos(a)
        /// </summary>
        Acos,
        
        /// <summary>
        /// Atan(a)
        /// </summary>
        Atan,
        
        /// <summary>
        /// Log(x;y)
        /// </summary>
        Log,
        
        /// <summary>
        /// Ln(x)
        /// </summary>
        Ln,
        
        /// <summary>
        /// Exp(x)
        /// </summary>
        Exp,
        
        /// <summary>
        /// PI()
        /// </summary>
        Pi,

        /// <summary>
        /// If(c,true,false)
        /// </summary>
        If,

        /// <summary>
        /// And(c1,c2,…,cN)
        /// </summary>
        And,

        /// <summary>
        /// Or(c1,c2,…,cN)
        /// </summary>
        Or,

        /// <summary>
        /// InRange(x,min..max)
        /// </summary>
        InRange,
        
        /// <summary>
        /// Has(p)
        /// </summary>
        Has,

        /// <summary>
        /// TMirrored()
        /// </summary>
        TMirrored,
        
        /// <summary>
        /// SMirrored()
        /// </summary>
        SMirrored,
        
        /// <summary>
        /// FirstTrue(c1:v1;c2:v2;…cN:vN;v)
        /// </summary>
        FirstTrue,
        
        /// <summary>
        /// ToUpper(s)
        /// </summary>
        ToUpper,
        
        /// <summary>
        /// ToLower(s)
        /// </summary>
        ToLower,
        
        /// <summary>
        /// LStr(s,l)
        /// </summary>
        LStr,
        
        /// <summary>
        /// RStr(s,l)
        /// </summary>
        RStr,
        
        /// <summary>
        /// SStr(s,i,l)
        /// </summary>
        SStr,
        
        /// <summary>
        /// StrLen(s)
        /// </summary>
        StrLen,
        
        /// <summary>
        /// StrIndex(s1,s2)
        /// </summary>
        StrIndex,
        
        /// <summary>
        /// ValueStr(p)
        /// </summary>
        ValueStr,
        
        /// <summary>
        /// EIndex(i)
        /// </summary>
        EIndex,
        
        /// <summary>
        /// Replace(s,s1,s2)
        /// </summary>
        Replace,
        
        /// <summary>
        /// Format(x,f)
        /// </summary>
        Format,
        
        /// <summary>
        /// CV(c)
        /// </summary>
        Cv,
        
        /// <summary>
        /// Count(s1,s2)
        /// </summary>
        Count,
        
        /// <summary>
        /// LStrIndex(s1,s2)
        /// </summary>
        LStrIndex,
        
        /// <summary>
        /// Not(c)
        /// </summary>
        Not,
        
        /// <summary>
        /// Distinct (s1,s2)
        /// </summary>
        Distinct,
        
        /// <summary>
        /// CVIf(c1,c2,…,cN,r)
        /// </summary>
        CvIf,
        
        /// <summary>
        /// CVOr(c1,c2,…,cN,r)
        /// </summary>
        CvOr,

        /// <summary>
        /// For some parameter type - return TRUE_VALUE or FALSE_VALUE
        /// </summary>
        HasValue, // 3.0
        
        /// <summary>
        /// Document title
        /// </summary>
        DocTitle, // 5.2

        /// <summary>
        /// These Z functions have no XML summary; the display name and the description key still
        /// come from EnumUtils.
        /// </summary>
        TargetBottomZ, // 5.3
        TargetTopZ, // 5.3
        SourceBottomZ, // 5.3
        SourceTopZ, // 5.3

        /// <summary>
        /// Sum
        /// </summary>
        GSum, // 5.5 Grouping formulas - E - группирует исполняемую формулу 

        /// <summary>
        /// Count
        /// </summary>
        GCount, // 5.5 Grouping formulas - S|T - группирует фильтром элемента

        /// <summary>
        /// Join
        /// </summary>
        GJoin, // 5.5 Grouping formulas - E - группирует исполняемую формулу как аргумент f - функция разделитель 

        /// <summary>
        /// Min
        /// </summary>
        GMin, // - E - группирует исполняемую формулу

        /// <summary>
        /// Max
        /// </summary>
        GMax, // - E - группирует исполняемую формулу

        /// <summary>
        /// Avg
        /// </summary>
        GAvg, // - E - группирует исполняемую формулу

        /// <summary>
        /// Current value number
        /// </summary>
        GIndex, // GIndex - возвращает текущий номер значения 

        /// <summary>
        /// Ranges(s,d) - g.Ranges = s.Split(d)
        /// </summary>
        Ranges, // 5.5

        #region 5.5 lookup functions.

        /// <summary>
        /// Min excel table values in column
        /// </summary>
        CcMin, // 5.5 lookup functions

        /// <summary>
        /// Max excel table values in column
        /// </summary>
        CcMax, // 5.5 lookup functions

        /// <summary>
        /// Min excel table values in row
        /// </summary>
        CrMin, // 5.5 lookup functions

        /// <summary>
        /// Max excel table values in row
        /// </summary>
        CrMax, // 5.5 lookup functions

        /// <summary>
        /// Provides access to the value of an element within the specified array
        /// </summary>
        Item, // Item(s,d,i) Item(g.Ranges,",",EIndex(@[Марка]))
        
        /// <summary>
        /// Find item in array
        /// </summary>
        FindItem, // FindItem(s,d,t)
        
        /// <summary>
        /// Return index of found item
        /// </summary>
        ItemIndex, // ItemIndex(s,d,t)
        
        /// <summary>
        /// Trim(s)
        /// </summary>
        Trim, // Trim(s)
        
        /// <summary>
        /// List(s,d)
        /// </summary>
        List, // List(s,d)

        /// <summary>
        /// Excel non-empty values in one specified column
        /// </summary>
        CcList, // CCList(c,r1..r2)

        /// <summary>
        /// Excel non-empty values in one specified row
        /// </summary>
        CrList, // CRList(r,c1..c2)

        #endregion

        /// <summary>
        /// RgxReplace(s,"s1",s2)
        /// </summary>
        RgxReplace,
        
        /// <summary>
        /// RgxMatch(s,"s1")
        /// </summary>
        RgxMatch,
        
        /// <summary>
        /// IsVertical(a)
        /// </summary>
        IsVertical,
        
        /// <summary>
        /// IsHorizontal(a)
        /// </summary>
        IsHorizontal,

        /// <summary>
        /// GetCurrentViewParameter(p)
        /// </summary>
        GetCurrentViewParameter, // 5.3
        
        #region 5.3

        /// <summary>
        /// Family instance orientation relative to source element
        /// </summary>
        SourceHandOrientation,
        /// <summary>
        /// Family instance orientation relative to source element
        /// </summary>
        SourceFacingOrientation,
        /// <summary>
        /// Family instance orientation relative to source element
        /// </summary>
        SourceUpOrientation,
        /// <summary>
        /// Family instance orientation relative to target element
        /// </summary>
        TargetHandOrientation,
        /// <summary>
        /// Family instance orientation relative to target element
        /// </summary>
        TargetFacingOrientation,
        /// <summary>
        /// Family instance orientation relative to target element
        /// </summary>
        TargetUpOrientation

        #endregion
    }
}
