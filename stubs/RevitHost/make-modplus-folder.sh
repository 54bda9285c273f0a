#!/usr/bin/env bash
# Lays out a ModPlus folder for trying the Revit launcher with the runner, as an installation has it:
#   <folder>/Extensions/LanleTro_Revit_2024.dll   the launcher build with the libraries it uses (RenbeRia, ModPlusAPI)
#   <folder>/Functions/Revit/<add-in>/            each add-in built so far (syriRix, zenneTec, ...)
# Point LANLETRO_DIR at the folder: the launcher loads the add-ins from its Functions\Revit.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
folder="${1:?usage: make-modplus-folder.sh <folder>}"
out=bin/Debug/net10.0-windows

addins="034_syriRix:syriRix 112_zenneTec:zenneTec 012_mprFloorByRoom:mprFloorByRoom 066_mprFlipped:mprFlipped 131_mprViewIn3D:mprViewIn3D 099_mideDor:mideDor 105_obnoTro:obnoTro 108_selraLia:selraLia 123_mprTypeManager:mprTypeManager 080_mprViewTemplateManager:mprViewTemplateManager 081_mprElevationsServices:mprElevations 082_mprWorksets:mprWorksets 150_mprToposolidFloorConverter:mprToposolidFloorConverter 129_mprMEPRotate:mprMEPRotate"

for project in launchers/Revit stubs/RevitHost; do
    dotnet build "$root/$project" --nologo -v quiet
done

mkdir -p "$folder/Extensions"
cp "$root/launchers/Revit/$out"/*.dll "$folder/Extensions/"
for addin in $addins; do
    project="${addin%%:*}" name="${addin##*:}"
    dotnet build "$root/$project" --nologo -v quiet
    mkdir -p "$folder/Functions/Revit/$name"
    cp "$root/$project/$out/$name.dll" "$folder/Functions/Revit/$name/"
done
echo "$folder: launcher LanleTro_Revit_2024, add-ins$(for a in $addins; do printf ' %s' "${a##*:}"; done)"
