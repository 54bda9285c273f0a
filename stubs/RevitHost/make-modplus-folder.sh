#!/usr/bin/env bash
# Lays out a ModPlus folder for trying the Revit launcher with the runner, as an installation has it:
#   <folder>/Extensions/LanleTro_Revit_2024.dll   the launcher build with the libraries it uses (RenbeRia, ModPlusAPI)
#   <folder>/Functions/Revit/<add-in>/            each add-in built so far (syriRix, zenneTec, ...)
# Point LANLETRO_DIR at the folder: the launcher loads the add-ins from its Functions\Revit.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
folder="${1:?usage: make-modplus-folder.sh <folder>}"
out=bin/Debug/net10.0-windows

addins="034_syriRix:syriRix 112_zenneTec:zenneTec 012_mprFloorByRoom:mprFloorByRoom 066_mprFlipped:mprFlipped 131_mprViewIn3D:mprViewIn3D 001_mprMaterialManager:mprMaterialManager 005_mprContextFilter:mprContextFilter:Gma.System.MouseKeyHook 007_mprCommands:mprCommands 016_lanvaZo:lanvaZo:CSharpFunctionalExtensions 027_mprExportToExcel:mprExportToExcel:* 026_mprApartmentViews:mprApartmentViews 021_mprColorizer:mprColorizer 024_mprWarningViewer:mprWarningViewer 017_calsaNex:calsaNex"

for project in launchers/Revit stubs/RevitHost; do
    dotnet build "$root/$project" --nologo -v quiet
done

mkdir -p "$folder/Extensions"
cp "$root/launchers/Revit/$out"/*.dll "$folder/Extensions/"
# each entry: <project folder>:<add-in>[:<library>,<library>...] (the libraries of its own that it loads beside it;
# * for every library of its build that the launcher's folder hasn't)
for addin in $addins; do
    IFS=: read -r project name libraries <<< "$addin"
    dotnet build "$root/$project" --nologo -v quiet
    mkdir -p "$folder/Functions/Revit/$name"
    if [ "$libraries" = "*" ]; then
        for file in "$root/$project/$out"/*.dll; do
            [ -e "$folder/Extensions/$(basename "$file")" ] || cp "$file" "$folder/Functions/Revit/$name/"
        done
        continue
    fi
    for file in $name ${libraries//,/ }; do
        cp "$root/$project/$out/$file.dll" "$folder/Functions/Revit/$name/"
    done
done
echo "$folder: launcher LanleTro_Revit_2024, add-ins$(for a in $addins; do printf ' %s' "$(cut -d: -f2 <<< "$a")"; done)"
