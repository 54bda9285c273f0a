#!/usr/bin/env bash
# Lays out a ModPlus folder for trying the Renga launcher with the runner, as an installation has it:
#   <folder>/LanleTro.RengaConnector.dll             the connector program of 023
#   <folder>/Languages/ru-RU.xml                      the default language's file (058_LanleTroAPI/Languages)
#   <folder>/Extensions/LanleTro_Renga_<ver>.dll      the launcher build (071) with the libraries it uses
#   <folder>/Extensions/Renga/<ver>/                  Interop.Renga.dll (stand-in) and Renga.NET8.PluginUtility.dll (stand-in)
#   <folder>/Functions/Renga/mrFindAndReplace/        the add-in and its search and replace library
#   <folder>/Functions/Renga/mrNotes/                 the add-in and its notes library
# Point LANLETRO_DIR at the folder: the launcher loads the add-ins from its Functions\Renga.
set -euo pipefail
root="$(cd "$(dirname "$0")/../.." && pwd)"
folder="${1:?usage: make-modplus-folder.sh <folder>}"
out=bin/Debug/net10.0-windows

for project in 023_part 071_ModPlus 097_mrFindAndReplace 002_BelroLia/src/mrNotes stubs/Renga.NET8.PluginUtility stubs/RengaHost; do
    dotnet build "$root/$project" --nologo -v quiet
done

launcher="$(basename "$(ls "$root/071_ModPlus/$out"/LanleTro_Renga_*.dll)" .dll)"
version="${launcher#LanleTro_Renga_}"
mkdir -p "$folder/Extensions/Renga/$version" "$folder/Functions/Renga/mrFindAndReplace" "$folder/Functions/Renga/mrNotes"

# the default language's file, which every text of the suite is read from
mkdir -p "$folder/Languages"
cp "$root/058_LanleTroAPI/Languages/ru-RU.xml" "$folder/Languages/"
cp "$root/023_part/$out"/LanleTro.RengaConnector.{dll,deps.json,runtimeconfig.json} "$folder/"
cp "$root/071_ModPlus/$out"/*.dll "$folder/Extensions/"
# the connector copies Interop.Renga.dll of the chosen Renga version into Extensions
rm -f "$folder/Extensions/Interop.Renga.dll"
cp "$root/stubs/Renga/$out/Interop.Renga.dll" "$root/stubs/Renga.NET8.PluginUtility/$out/Renga.NET8.PluginUtility.dll" \
   "$folder/Extensions/Renga/$version/"
cp "$root/097_mrFindAndReplace/$out"/{mrFindAndReplace,SearchAndReplaceCore,ModPlus.Xaml.Behaviors}.dll "$folder/Functions/Renga/mrFindAndReplace/"
cp "$root/002_BelroLia/src/mrNotes/$out"/{mrNotes,BelroLia}.dll "$folder/Functions/Renga/mrNotes/"
echo "$folder: launcher $launcher, add-ins mrFindAndReplace and mrNotes"
