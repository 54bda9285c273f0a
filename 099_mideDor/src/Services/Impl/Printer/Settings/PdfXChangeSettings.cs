/*
 * Writes a fixed table of 52 custom sheet sizes into numbered per-user registry slots, and checks
 * whether a given print format matches one of them. AddSheetsToRegistry fills subkeys 00 to 51
 * under one current-user path. Each slot gets an ID, a display name, a width and height in tenths
 * of a millimetre, and a second prefixed name. IsInRegistry walks the same 52 slots, stops at the
 * first slot whose name equals the format's form name, and compares its sizes after dividing by
 * ten. The two methods share only the path constants and the slot count and keep no state, so they
 * can be called in any order; when the slots are absent the check returns false.
 */
using System;
using Microsoft.Win32;
using mideDor.Model.Printer;

namespace mideDor.Services.Impl.Printer.Settings
{
    /// <summary>
    /// Pdf-XChange Printer Driver settings from registry
    /// </summary>
    public class PdfXChangeSettings
    {
        /// <summary>
        /// Relative key path under HKEY_CURRENT_USER without the slot suffix. Both methods append a
        /// two-digit slot number to it, so slot 7 is this path followed by "07". The reader opens
        /// it through Registry.CurrentUser, whose OpenSubKey expects a path relative to that hive.
        /// </summary>
        private const string USER_ROOT = "Software\\Tracker Software\\PDF-XChange Lite\\Custom Forms\\Items\\0000"; // current user
        /// <summary>
        /// The static Registry.SetValue takes a full key name that must begin with a root hive
        /// name, hence the prefix. It addresses exactly the same slot keys that USER_ROOT reaches
        /// through Registry.CurrentUser.
        /// </summary>
        private const string HKCU_USER_ROOT = "HKEY_CURRENT_USER\\" + USER_ROOT;
        /// <summary>
        /// Number of slots IsInRegistry scans, matching the 52 blocks AddSheetsToRegistry writes to
        /// slots 00 through 51. A block added to the writer without raising this value lands in
        /// slot 52 or later, and the check never looks there.
        /// </summary>
        private static readonly int COUNT = 52;//0-51

        /// <summary>
        /// Check if format is present in registry
        /// </summary>
        /// <param name="format">Format</param>
        /// <returns>False if not present</returns>
        public static bool IsInRegistry(PrintFormat format)
        {
            // Slots are scanned in ascending order and the loop ends at the first name match, so a
            // name stored in two slots is judged only by the lower-numbered one.
            for (var i = 0; i < COUNT; i++)
            {
                // Builds the same two-digit suffix the writer produces with ToString("00"): i = 3
                // gives "03" and i = 27 gives "27". Both forms agree only while the index stays
                // below 100.
                var regPath = i < 10 ? USER_ROOT + "0" + i : USER_ROOT + string.Empty + i;
                // OpenSubKey opens the slot read-only and returns null when the slot key does not
                // exist. The using block releases each key handle before the next iteration opens
                // another.
                using (var key = Registry.CurrentUser.OpenSubKey(regPath))
                {
                    // A missing slot (null key) or a slot without a t.Name value yields a null
                    // name, and the slot is skipped.
                    var name = key?.GetValue("t.Name")?.ToString();
                    // The comparison is ordinal and ignores case only, so FormName must reproduce
                    // the stored text exactly, including spaces, the " R" suffix and each
                    // character's alphabet. Visually identical letters from different scripts do
                    // not match.
                    if (name != null && name.Equals(format.FormName, StringComparison.OrdinalIgnoreCase))
                    {
                        // Sizes are stored in tenths of a millimetre, and integer division
                        // truncates them: 11890 becomes 1189 and a stored 8415 would become 841. A
                        // missing value gives a null string, which Convert.ToInt32 turns into 0;
                        // non-numeric text throws FormatException out of this method.
                        var h = Convert.ToInt32(key.GetValue("i.Height")?.ToString()) / 10;
                        var w = Convert.ToInt32(key.GetValue("i.Width")?.ToString()) / 10;
                        // The first name match decides the result, and a size mismatch returns
                        // false without checking later slots. Example: slot 00 stores width 11890
                        // and height 8410, so the check is true only for HeightMm 841 and WidthMm
                        // 1189. The same name with those two values swapped gives false.
                        return h == format.HeightMm && w == format.WidthMm;
                    }
                }
            }

            // Reached when none of the 52 slots holds a matching name, which includes the case
            // where no slot key exists at all.
            return false;
        }

        /// <summary>
        /// Добавить в реестр "HKEY_CURRENT_USER"
        /// </summary>
        public static void AddSheetsToRegistry()
        {
            // Slot index for the next block. The first block uses 0 directly and every later block
            // pre-increments before formatting, so the 52 blocks fill slots 00 to 51 in source
            // order. Moving a block changes which slot it occupies but not the total.
            var count = 0;

            //A0A
            var regPath = HKCU_USER_ROOT + count.ToString("00");
            // i.ID is written as a DWORD and rises by one per block, so slot n gets 556 + n, from
            // 556 at slot 00 to 607 at slot 51. A block inserted in the middle should keep that
            // sequence consistent with its neighbours.
            Registry.SetValue(regPath, "i.ID", 556, RegistryValueKind.DWord);
            // SetValue with a string and no explicit kind stores a string value. The key is
            // created if missing and existing values are overwritten, so a second run rewrites the
            // same 52 slots instead of adding more. Other values already under a slot are left as
            // they are.
            Registry.SetValue(regPath, "t.Name", "A0A (841 х 1189)");
            // Width and height are in tenths of a millimetre; IsInRegistry divides by ten, giving
            // 1189 mm wide and 841 mm high for this slot. The name lists the height first.
            Registry.SetValue(regPath, "i.Width", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8410, RegistryValueKind.DWord);
            // t.XpsName repeats the name behind a fixed prefix. IsInRegistry never reads it, so
            // only t.Name, i.Width and i.Height affect the check.
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A0A (841 х 1189)");

            //A0x2
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 01, ID 557: 16820 and 11890 become 1682 mm wide and 1189 mm high. As in slot
            // 00, the name gives height first.
            Registry.SetValue(regPath, "i.ID", 557, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A0×2 (1189 х 1682)");
            Registry.SetValue(regPath, "i.Width", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A0×2 (1189 х 1682)");

            //A0x3
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 558, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A0×3 (1189 х 2523)");
            Registry.SetValue(regPath, "i.Width", 25230, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A0×3  (1189 х 2523)");

            //A0K
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 03 holds slot 00's sizes swapped: width 8410 and height 11890, so 841 by 1189
            // mm. Its name again lists height first, as (1189 х 841).
            Registry.SetValue(regPath, "i.ID", 559, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A0K (1189 х 841)");
            Registry.SetValue(regPath, "i.Width", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A0K (1189 х 841)");

            //А0х2 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 04 swaps slot 01's width and height, 16820/11890 becoming 11890/16820, yet
            // keeps slot 01's numbers in the name and adds " R". The first number in an R name is
            // therefore the width. Its XpsName ends in "(1)" rather than " R".
            Registry.SetValue(regPath, "i.ID", 560, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А0х2 (1189 х 1682) R");
            Registry.SetValue(regPath, "i.Width", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А0х2 (1189 х 1682)(1)");

            //А0х3 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 05, ID 561, is slot 02 rotated the same way: width 11890 and height 25230 give
            // 1189 by 2523 mm.
            Registry.SetValue(regPath, "i.ID", 561, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А0х3 (1189 х 2523) R");
            Registry.SetValue(regPath, "i.Width", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 25230, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А0х3 (1189 х 2523)(1)");

            //A1x3
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 06, ID 562: 17830 by 8410 gives 1783 mm wide and 841 mm high, matching the
            // name's (841 х 1783).
            Registry.SetValue(regPath, "i.ID", 562, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A1×3 (841 х 1783)");
            Registry.SetValue(regPath, "i.Width", 17830, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A1×3 (841 х 1783)");

            //A1x4
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 563, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A1×4 (841 х 2378)");
            Registry.SetValue(regPath, "i.Width", 23780, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A1×4 (841 х 2378)");

            //A1A
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 08, ID 564: width 8410 and height 5940 give 841 by 594 mm. Slot 09, next, holds
            // the same pair swapped.
            Registry.SetValue(regPath, "i.ID", 564, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A1A (594 х 841)");
            Registry.SetValue(regPath, "i.Width", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A1A (594 х 841)");

            //A1K
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 09, ID 565: the check passes here only for WidthMm 594 and HeightMm 841.
            Registry.SetValue(regPath, "i.ID", 565, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A1K (841 х 594)");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A1K (841 х 594)");

            //А1х3 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 10 rotates slot 06: width 8410 and height 17830. The name keeps slot 06's (841
            // х 1783) with " R" appended.
            Registry.SetValue(regPath, "i.ID", 566, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А1х3 (841 х 1783) R");
            Registry.SetValue(regPath, "i.Width", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 17830, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А1х3 (841 х 1783)(1)");

            //А1х4 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 567, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А1х4 (841 х 2378) R");
            Registry.SetValue(regPath, "i.Width", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 23780, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А1х4 (841 х 2378)(1)");

            //Buklet D12
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 12, ID 568: the name has no letter prefix and consists only of the dimensions.
            // Its height of 6310 exceeds its width of 5940, giving 594 by 631 mm.
            Registry.SetValue(regPath, "i.ID", 568, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "(631 х 594)");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 6310, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:(631 х 594)");

            //Buklet D12 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 13 swaps slot 12 to width 6310 and height 5940. Here the R entry is the wider
            // of the pair, so " R" marks a swap relative to the preceding slot rather than a fixed
            // orientation.
            Registry.SetValue(regPath, "i.ID", 569, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "(631 х 594) R");
            Registry.SetValue(regPath, "i.Width", 6310, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:(631 х 594)(1)");

            //Buklet D12x2
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 14, ID 570: 10510 by 5940 gives 1051 mm wide and 594 mm high.
            Registry.SetValue(regPath, "i.ID", 570, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "(594 х 1051)");
            Registry.SetValue(regPath, "i.Width", 10510, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:(594 х 1051)");

            //Buklet D12x2 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 15 rotates slot 14 to width 5940 and height 10510. Its XpsName uses the "(1)"
            // ending like the other swapped slots.
            Registry.SetValue(regPath, "i.ID", 571, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "(594 х 1051) R");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 10510, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:(594 х 1051)(1)");

            //A2x3
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 16, ID 572, begins a run of three widths (1261, 1682 and 2102 mm) at a common
            // height of 594 mm, in slots 16 to 18.
            Registry.SetValue(regPath, "i.ID", 572, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A2×3 (594 х 1261)");
            Registry.SetValue(regPath, "i.Width", 12610, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A2×3 (594 х 1261)");

            //A2x4
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 573, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A2×4 (594 х 1682)");
            Registry.SetValue(regPath, "i.Width", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A2×4 (594 х 1682)");

            //A2x5
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 574, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A2×5 (594 х 2102)");
            Registry.SetValue(regPath, "i.Width", 21020, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A2×5 (594 х 2102)");

            //A2A
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 19, ID 575: width 5940 and height 4200 give 594 by 420 mm. Slot 20 holds the
            // swapped pair.
            Registry.SetValue(regPath, "i.ID", 575, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A2A (420 х 594)");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A2A (420 х 594)");

            //A2K
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 576, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A2K (594 х 420)");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A2K (594 х 420)");

            //А2х3 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slots 21 to 23 rotate slots 16 to 18 in the same order. Here, slot 16's 12610 by
            // 5940 becomes width 5940 and height 12610.
            Registry.SetValue(regPath, "i.ID", 577, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А2х3 (594 х 1261) R");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 12610, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А2х3 (594 х 1261)(1)");

            //А2х4 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 578, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А2х4 (594 х 1682) R");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А2х4 (594 х 1682)(1)");

            //А2х5 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 579, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А2х5 (594 х 2102) R");
            Registry.SetValue(regPath, "i.Width", 5940, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 21020, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А2х5 (594 х 2102)(1)");

            //A3x3
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 24, ID 580, begins five widths at a common 420 mm height in slots 24 to 28. For
            // this slot, 8910 by 4200 gives 891 by 420 mm.
            Registry.SetValue(regPath, "i.ID", 580, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3×3 (420 х 891)");
            Registry.SetValue(regPath, "i.Width", 8910, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3×3 (420 х 891)");

            //A3x4
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 581, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3×4 (420 х 1189)");
            Registry.SetValue(regPath, "i.Width", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3×4 (420 х 1189)");

            //A3x5
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 582, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3×5 (420 х 1486)");
            Registry.SetValue(regPath, "i.Width", 14860, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3×5 (420 х 1486)");

            //A3x6
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 583, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3×6 (420 х 1783)");
            Registry.SetValue(regPath, "i.Width", 17830, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3×6 (420 х 1783)");

            //A3x7
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 28, ID 584: 20800 by 4200 gives 2080 mm wide and 420 mm high, the widest entry
            // of this run.
            Registry.SetValue(regPath, "i.ID", 584, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3×7 (420 х 2080)");
            Registry.SetValue(regPath, "i.Width", 20800, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3×7 (420 х 2080)");

            //A3A
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 29, ID 585: width 4200 and height 2970 give 420 by 297 mm. Slot 30 holds the
            // swapped pair.
            Registry.SetValue(regPath, "i.ID", 585, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3A (297 х 420)");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3A (297 х 420)");

            //A3K
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 586, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A3K (420 х 297)");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A3K (420 х 297)");

            //А3x3 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slots 31 to 35 rotate slots 24 to 28 in order. Here, slot 24's 8910 by 4200 becomes
            // width 4200 and height 8910.
            Registry.SetValue(regPath, "i.ID", 587, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А3х3 (420 х 891) R");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8910, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А3х3 (420 х 891)(1)");

            //А3x4 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 588, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А3х4 (420 х 1189) R");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 11890, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А3х4 (420 х 1189)(1)");

            //А3x5 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 589, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А3х5 (420 х 1486) R");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 14860, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А3х5 (420 х 1486)(1)");

            //А3x6 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 590, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А3х6 (420 х 1783) R");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 17830, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А3х6 (420 х 1783)(1)");

            //А3x7 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 35, ID 591, rotates slot 28: width 4200 and height 20800 give 420 by 2080 mm.
            Registry.SetValue(regPath, "i.ID", 591, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А3х7 (420 х 2080) R");
            Registry.SetValue(regPath, "i.Width", 4200, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 20800, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А3х7 (420 х 2080)(1)");

            //A4A
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 36, ID 592: width 2970 and height 2100 give 297 by 210 mm. Slot 37 swaps them.
            Registry.SetValue(regPath, "i.ID", 592, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4A (210 х 297)");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2100, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4A (210 х 297)");

            //A4K
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 593, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4K (297 х 210)");
            Registry.SetValue(regPath, "i.Width", 2100, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4K (297 х 210)");

            //A4x3
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 38, ID 594, begins seven widths at a common 297 mm height in slots 38 to 44.
            // For this slot, 6300 gives 630 mm.
            Registry.SetValue(regPath, "i.ID", 594, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×3 (297 х 630)");
            Registry.SetValue(regPath, "i.Width", 6300, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×3 (297 х 630)");

            //A4x4
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 595, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×4 (297 х 841)");
            Registry.SetValue(regPath, "i.Width", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×4 (297 х 841)");

            //A4x5
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 596, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×5 (297 х 1051)");
            Registry.SetValue(regPath, "i.Width", 10510, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×5 (297 х 1051)");

            //A4x6
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 597, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×6 (297 х 1261)");
            Registry.SetValue(regPath, "i.Width", 12610, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×6 (297 х 1261)");

            //A4x7
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 598, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×7 (297 х 1471)");
            Registry.SetValue(regPath, "i.Width", 14710, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×7 (297 х 1471)");

            //A4x8
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 599, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×8 (297 х 1682)");
            Registry.SetValue(regPath, "i.Width", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×8 (297 х 1682)");

            //A4x9
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 44, ID 600, closes that run: 18920 by 2970 gives 1892 by 297 mm.
            Registry.SetValue(regPath, "i.ID", 600, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "A4×9 (297 х 1892)");
            Registry.SetValue(regPath, "i.Width", 18920, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:A4×9 (297 х 1892)");

            //А4x3 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slots 45 to 51 rotate slots 38 to 44 in order, so slot 45 (ID 601) is 2970 wide and
            // 6300 high.
            Registry.SetValue(regPath, "i.ID", 601, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х3 (297 х 630) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 6300, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х3 (297 х 630)(1)");

            //А4x4 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 602, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х4 (297 х 841) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 8410, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х4 (297 х 841)(1)");

            //А4x5 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 603, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х5 (297 х 1051) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 10510, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х5 (297 х 1051)(1)");

            //А4x6 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 604, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х6 (297 х 1261) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 12610, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х6 (297 х 1261)(1)");

            //А4x7 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 605, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х7 (297 х 1471) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 14710, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х7 (297 х 1471)(1)");

            //А4x8 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            Registry.SetValue(regPath, "i.ID", 606, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х8 (297 х 1682) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 16820, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х8 (297 х 1682)(1)");

            //А4x9 R
            regPath = HKCU_USER_ROOT + (++count).ToString("00");
            // Slot 51, ID 607, is the last one written. It is the highest index IsInRegistry
            // reaches with COUNT at 52. An exception from any earlier write ends the method,
            // leaving the slots before it written and this one untouched.
            Registry.SetValue(regPath, "i.ID", 607, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.Name", "А4х9 (297 х 1892) R");
            Registry.SetValue(regPath, "i.Width", 2970, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "i.Height", 18920, RegistryValueKind.DWord);
            Registry.SetValue(regPath, "t.XpsName", "ns0000:А4х9 (297 х 1892)(1)");
        }
    }
}
