#!/usr/bin/env bash
# Lays out a ModPlus folder for trying the Revit launcher with the runner, as an installation has it:
#   <folder>/Languages/ru-RU.xml                  the default language's file (058_LanleTroAPI/Languages)
#   <folder>/Extensions/LanleTro_Revit_2024.dll   the launcher build with the libraries it uses (RenbeRia, ModPlusAPI)
#   <folder>/Functions/Revit/<add-in>/            each add-in built so far (syriRix, zenneTec, ...)
# Point LANLETRO_DIR at the folder: the launcher loads the add-ins from its Functions\Revit.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
folder="${1:?usage: make-modplus-folder.sh <folder>}"
out=bin/Debug/net10.0-windows

# one add-in a line: <project folder>:<assembly name>
addins="
034_syriRix:syriRix
112_zenneTec:zenneTec
012_mprFloorByRoom:mprFloorByRoom
066_mprFlipped:mprFlipped
131_mprViewIn3D:mprViewIn3D
099_mideDor:mideDor
013_elraBex:elraBex
078_dorsaNix:dorsaNix
136_mprSheetCopy:mprSheetCopy
014_renreRa:renreRa
010_fenlaLor:fenlaLor
020_Reinforcement:elmeVio
106_galraRio:galraRio
030_mprCopyParameterValues:mprCopyParameterValues
035_norroLio:norroLio
092_mprSplitRebar:mprSplitRebar
047_drasaTro:drasaTro
122_mprAlignViews:mprAlignViews
107_mprViewColorOn3D:mprViewColorOn3D
061_elveRa:elveRa
063_evtaFen:evtaFen
142_belviRex:belviRex
124_jalviTec:jalviTec
001_mprMaterialManager:mprMaterialManager
005_mprContextFilter:mprContextFilter
007_mprCommands:mprCommands
016_lanvaZo:lanvaZo
027_mprExportToExcel:mprExportToExcel
026_mprApartmentViews:mprApartmentViews
021_mprColorizer:mprColorizer
024_mprWarningViewer:mprWarningViewer
017_calsaNex:calsaNex
041_dalnoRex:dalnoRex
091_mprInteriorPlanDimensions:mprInteriorPlanDimensions
096_pelleLia:pelleLia
086_mprQRCode:mprQRCode
088_mprTagless:mprTagless
075_mprEqualCurtainWalls:mprEqualCurtainWalls
062_miveNix:miveNix
140_mprNumbering:mprNumbering
065_mprFilterSelection:mprFilterSelection
105_obnoTro:obnoTro
108_selraLia:selraLia
123_mprTypeManager:mprTypeManager
080_mprViewTemplateManager:mprViewTemplateManager
081_mprElevationsServices:mprElevations
082_mprWorksets:mprWorksets
150_mprToposolidFloorConverter:mprToposolidFloorConverter
134_mprCopyElementsToOpenDocuments:mprCopyElementsToOpenDocuments
129_mprMEPRotate:mprMEPRotate
070_obmeRio:obmeRio
132_mibeBex:mibeBex
147_mprVisibility:mprVisibility
137_ixriDor:ixriDor
141_ralriTro:ralriTro
084_mprMEPAlign:mprMEPAlign
101_mprDimByLine:mprDimByLine
"

for project in launchers/Revit stubs/RevitHost; do
    dotnet build "$root/$project" --nologo -v quiet
done

# the default language's file, which every text of the suite is read from
mkdir -p "$folder/Languages"
cp "$root/058_LanleTroAPI/Languages/ru-RU.xml" "$folder/Languages/"
mkdir -p "$folder/Extensions"
cp "$root/launchers/Revit/$out"/*.dll "$folder/Extensions/"
for addin in $addins; do
    project="${addin%%:*}" name="${addin##*:}"
    dotnet build "$root/$project" --nologo -v quiet
    mkdir -p "$folder/Functions/Revit/$name"
    cp "$root/$project/$out/$name.dll" "$folder/Functions/Revit/$name/"
    # the add-in's own libraries (Reinforcement.Common, ...): those the launcher doesn't bring
    for dll in "$root/$project/$out"/*.dll; do
        [ -e "$folder/Extensions/$(basename "$dll")" ] || cp "$dll" "$folder/Functions/Revit/$name/"
    done
done
echo "$folder: launcher LanleTro_Revit_2024, add-ins$(for a in $addins; do printf ' %s' "$(cut -d: -f2 <<< "$a")"; done)"
