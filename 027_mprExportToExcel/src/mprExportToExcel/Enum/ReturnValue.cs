/*
 * Serializable outcome codes from zero to three; ExportOptions.Result holds one.
 */
using System;

namespace mprExportToExcel.Enum;

[Serializable]
public enum ReturnValue
{
    Success = 0,
    Abort = 1,
    Rewrite = 2,
    Add = 3,
}
