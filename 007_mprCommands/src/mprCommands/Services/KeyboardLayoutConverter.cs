namespace mprCommands.Services;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// Перевод текста, набранного в одной раскладке клавиатуры, в другую: те же клавиши в другой раскладке
/// (например, "цфдд" в русской раскладке - "wall" в английской)
/// </summary>
public static class KeyboardLayoutConverter
{
    private const uint MapVkToVsc = 0;

    /// <summary>
    /// Текст во всех других раскладках, установленных в системе (из каждой раскладки в каждую другую,
    /// где переводятся все символы)
    /// </summary>
    /// <param name="text">Набранный текст</param>
    public static IList<KeyboardLayoutVariant> GetVariants(string text)
    {
        var variants = new List<KeyboardLayoutVariant>();
        var layouts = GetLayouts();
        foreach (var source in layouts)
        {
            foreach (var target in layouts)
            {
                if (source == target)
                    continue;
                var converted = Convert(text, source, target);
                if (converted != null && converted != text)
                    variants.Add(new KeyboardLayoutVariant(converted, source, target));
            }
        }

        return variants;
    }

    /// <summary>
    /// Текст, набранный теми же клавишами в другой раскладке, или null, если какой-то символ не набирается
    /// в исходной раскладке или его клавиша не дает символа в целевой
    /// </summary>
    /// <param name="text">Текст</param>
    /// <param name="sourceLayout">Исходная раскладка</param>
    /// <param name="targetLayout">Целевая раскладка</param>
    public static string Convert(string text, nint sourceLayout, nint targetLayout)
    {
        try
        {
            var result = new StringBuilder(text.Length);
            var keyState = new byte[256];
            var buffer = new StringBuilder(4);
            foreach (var c in text)
            {
                if (char.IsWhiteSpace(c) || char.IsDigit(c))
                {
                    result.Append(c);
                    continue;
                }

                var vkAndShift = VkKeyScanEx(c, sourceLayout);
                if (vkAndShift == -1)
                    return null;
                var vk = (uint)(vkAndShift & 0xFF);
                Array.Clear(keyState, 0, keyState.Length);
                if ((vkAndShift & 0x100) != 0)
                    keyState[0x10] = 0x80;
                buffer.Clear();
                var count = ToUnicodeEx(vk, MapVirtualKeyEx(vk, MapVkToVsc, sourceLayout), keyState, buffer, buffer.Capacity, 0, targetLayout);
                if (count != 1)
                    return null;
                result.Append(buffer[0]);
            }

            return result.ToString();
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            // No keyboard layouts of the system here
            return null;
        }
    }

    private static IList<nint> GetLayouts()
    {
        try
        {
            var count = GetKeyboardLayoutList(0, null);
            var layouts = new nint[count];
            GetKeyboardLayoutList(count, layouts);
            return layouts;
        }
        catch (Exception exception) when (exception is DllNotFoundException or EntryPointNotFoundException)
        {
            return Array.Empty<nint>();
        }
    }

    [DllImport("user32.dll")]
    private static extern int GetKeyboardLayoutList(int nBuff, [Out] nint[] lpList);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern short VkKeyScanEx(char ch, nint dwhkl);

    [DllImport("user32.dll")]
    private static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, nint dwhkl);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int ToUnicodeEx(uint wVirtKey, uint wScanCode, byte[] lpKeyState, [Out] StringBuilder pwszBuff, int cchBuff, uint wFlags, nint dwhkl);
}
