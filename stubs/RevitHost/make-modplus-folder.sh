#!/usr/bin/env bash
# Lays out a ModPlus folder for trying the Revit launcher with the runner, as an installation has it:
#   <folder>/Extensions/LanleTro_Revit_2024.dll   the launcher build with the libraries it uses (RenbeRia, ModPlusAPI)
#   <folder>/Functions/Revit/syriRix/             the add-in syriRix
# Point LANLETRO_DIR at the folder: the launcher loads the add-ins from its Functions\Revit.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
folder="${1:?usage: make-modplus-folder.sh <folder>}"
out=bin/Debug/net10.0-windows

for project in launchers/Revit 034_syriRix stubs/RevitHost; do
    dotnet build "$root/$project" --nologo -v quiet
done

mkdir -p "$folder/Extensions" "$folder/Functions/Revit/syriRix"
cp "$root/launchers/Revit/$out"/*.dll "$folder/Extensions/"
cp "$root/034_syriRix/$out/syriRix.dll" "$folder/Functions/Revit/syriRix/"
echo "$folder: launcher LanleTro_Revit_2024, add-in syriRix"
