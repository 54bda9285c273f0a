/*
 * Maps Revit's layer function enumeration onto the plugin's FunctionStructureLayer, then turns
 * that into localized display text. LayerWrapper stores both when it wraps a layer. Each switch
 * lists its values explicitly and throws ArgumentOutOfRangeException for anything else, so a new
 * member on either enum needs a matching arm.
 */
using System;
using Autodesk.Revit.DB;
using evtaFen.Enum;
using ModPlusAPI;
using MaterialFunctionAssignment = Autodesk.Revit.DB.MaterialFunctionAssignment;

namespace evtaFen.Services
{
    internal static class EnumExtensions
    {
        /// <summary>
        /// One-to-one by member name; no two Revit values share a result.
        /// </summary>
        public static FunctionStructureLayer Convert(this MaterialFunctionAssignment materialFunction)
        {
            return materialFunction switch
            {
                MaterialFunctionAssignment.Structure => FunctionStructureLayer.Structure,
                MaterialFunctionAssignment.Substrate => FunctionStructureLayer.Substrate,
                MaterialFunctionAssignment.Insulation => FunctionStructureLayer.Insulation,
                MaterialFunctionAssignment.Finish1 => FunctionStructureLayer.Finish1,
                MaterialFunctionAssignment.Finish2 => FunctionStructureLayer.Finish2,
                MaterialFunctionAssignment.Membrane => FunctionStructureLayer.Membrane,
                MaterialFunctionAssignment.StructuralDeck => FunctionStructureLayer.StructuralDeck,
                MaterialFunctionAssignment.None => FunctionStructureLayer.None,
                _ => throw new ArgumentOutOfRangeException(nameof(materialFunction), materialFunction, null)
            };
        }

        public static string ConvertToText(this FunctionStructureLayer functionStructureLayer)
        {
            // None maps to an empty string, so a layer with no function shows no function text.
            return functionStructureLayer switch
            {
                FunctionStructureLayer.Structure => Language.GetItem("str1"),
                FunctionStructureLayer.Substrate => Language.GetItem("str2"),
                FunctionStructureLayer.Insulation => Language.GetItem("str3"),
                FunctionStructureLayer.Finish1 => Language.GetItem("str4"),
                FunctionStructureLayer.Finish2 => Language.GetItem("str5"),
                FunctionStructureLayer.Membrane => Language.GetItem("str6"),
                FunctionStructureLayer.StructuralDeck => Language.GetItem("str7"),
                FunctionStructureLayer.None => string.Empty,
                _ => throw new ArgumentOutOfRangeException(nameof(functionStructureLayer), functionStructureLayer, null)
            };
        }
    }
}
