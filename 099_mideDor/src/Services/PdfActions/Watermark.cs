/*
 * A page action that writes one line of watermark text onto each page it processes.
 * AddWatermarkRules must run first to load the message and rules from the organization
 * configuration. For a page, CustomAction picks a rule by title block name, loads the rule's font,
 * and scales the rule's millimetre offsets and font size to page points using the title block
 * size. It then logs a set of diagnostics and draws the text on the over-content. The diagnostics
 * only log: the text is written even when the computed point is invalid or off the page.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using mideDor.Commands;
using mideDor.Model;
using mideDor.Services.Impl.Common;
using mideDor.Services.PdfActions.Utils;
using iTextSharp.text;
using iTextSharp.text.exceptions;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using File = System.IO.File;
using Image = iTextSharp.text.Image;

namespace mideDor.Services.PdfActions
{
    /// <summary>Действие водяными знаками</summary>
    public class Watermark : BasePdfAction
    {
        private string _message;
        private List<WatermarkRule> _watermarkRules;

        /// <summary>Добавить правила водяных знаков</summary>
        /// <param name="organizationConfiguration">Конфигурация организации</param>
        public void AddWatermarkRules(OrganizationConfiguration organizationConfiguration)
        {
            _message = organizationConfiguration.WatermarkMessage;
            _watermarkRules = organizationConfiguration.GetWatermarkRules();
            PrintCommand.Logger?.Info(
                $"[Watermark] Текст водяного знака: \"{_message}\". Количество правил: {_watermarkRules?.Count ?? 0}",
                nameof(AddWatermarkRules));
        }
        
        /// <inheritdoc />
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, SheetRowItem sheet)
        {
            // An empty message is only reported, and drawing still goes ahead.
            if (string.IsNullOrEmpty(_message))
            {
                PrintCommand.Logger?.Warn($"[Watermark] Текст водяного знака пустой. Водяной знак не будет виден в файле", nameof(CustomAction));
            }
            
            var rule = GetRule(sheet);
            // Over-content puts the text above everything already on the page.
            var canvas = stamper.GetOverContent(pageNumber);
            var bf = GetFont(rule.FontFileName);

            
            canvas.BeginText();

            // With rotation applied, width and height follow the displayed orientation, so the
            // scaling matches the rotated page.
            var mediabox = reader.GetPageSizeWithRotation(pageNumber);
            // Only logged; the divisions below then produce Infinity or NaN, which the check
            // further down reports.
            if (sheet.TitleBlock.HeightMm == 0)
            {
                PrintCommand.Logger?.Error($"[Watermark] Высота основной надписи равна 0. Вычислить положение " +
                               $"водяного знака невозможно, водяной знак будет размещен за пределами листа", null,
                    nameof(CustomAction));
            }
            // RightOffset and BottomOffset are in title-block millimetres and are scaled to points
            // by the page width or height divided by the matching title block dimension. A zero
            // dimension gives Infinity or NaN here instead of an exception.
            float x = mediabox.Right - mediabox.Width / sheet.TitleBlock.WidthMm * rule.RightOffset;
            // Example: page height 842 pt, title block height 297 mm and BottomOffset 65 give 842
            // / 297 * 65 ≈ 184.3 pt above the bottom. Page width 595 pt, title block width 210 mm
            // and RightOffset 185 give x ≈ 595 − 524.2 = 70.8.
            float y = mediabox.Bottom + mediabox.Height / sheet.TitleBlock.HeightMm * rule.BottomOffset; // Смещение вверх
            // The font size uses only the vertical factor. A FontSize of 5 on the page above gives
            // about 14.2 pt.
            float fytmp = mediabox.Height / sheet.TitleBlock.HeightMm * rule.FontSize;

            canvas.SetFontAndSize(bf, fytmp);
            canvas.SetColorFill(rule.Color);
            PrintCommand.Logger?.Info($"[Watermark] Страница {pageNumber}. Размер страницы (pt): {mediabox.Width:F1} x {mediabox.Height:F1}, " +
                          $"поворот: {mediabox.Rotation}. Границы: left {mediabox.Left:F1}, bottom {mediabox.Bottom:F1}, " +
                          $"right {mediabox.Right:F1}, top {mediabox.Top:F1}", nameof(CustomAction));
            PrintCommand.Logger?.Info($"[Watermark] Основная надпись: \"{sheet.TitleBlock.Name}\", размер (мм): " +
                          $"{sheet.TitleBlock.WidthMm} x {sheet.TitleBlock.HeightMm}", nameof(CustomAction));
            PrintCommand.Logger?.Info($"[Watermark] Позиция текста: X {x:F1}, Y {y:F1}, высота шрифта {fytmp:F1}, " +
                          $"поворот {rule.Rotation}, цвет RGB({rule.Color.R};{rule.Color.G};{rule.Color.B})", nameof(CustomAction));

            Rectangle cropbox = reader.GetCropBox(pageNumber);
            PrintCommand.Logger?.Info($"[Watermark] Область обрезки (CropBox): left {cropbox.Left:F1}, bottom {cropbox.Bottom:F1}, " +
                          $"right {cropbox.Right:F1}, top {cropbox.Top:F1}", nameof(CustomAction));
            // The checks run in order (non-finite, outside the media box, outside the crop box),
            // and only the first that applies is logged.
            if (float.IsNaN(x) || float.IsInfinity(x) || float.IsNaN(y) || float.IsInfinity(y))
            {
                PrintCommand.Logger?.Error($"[Watermark] Координаты водяного знака вычислены некорректно (NaN/Infinity). " +
                               $"Водяной знак не будет отображен", null, nameof(CustomAction));
            }
            else if (x < mediabox.Left || x > mediabox.Right || y < mediabox.Bottom || y > mediabox.Top)
            {
                PrintCommand.Logger?.Warn($"[Watermark] Точка вставки водяного знака находится за пределами страницы! " +
                              $"Проверьте значения отступов (RightOffset/BottomOffset) в файле правил водяных знаков", nameof(CustomAction));
            }
            else if (x < cropbox.Left || x > cropbox.Right || y < cropbox.Bottom || y > cropbox.Top)
            {
                PrintCommand.Logger?.Warn($"[Watermark] Точка вставки водяного знака находится ЗА ПРЕДЕЛАМИ ОБЛАСТИ ОБРЕЗКИ (CropBox). " +
                              $"Водяной знак будет записан в файл, но не будет виден. Наиболее вероятная причина - подрезка под размер основной надписи, " +
                              $"выполняемая до добавления водяного знака", nameof(CustomAction));
            }
            // Left alignment starts the text at (x, y), and the rotation is in degrees around that
            // point. The call must sit between BeginText and EndText.
            canvas.ShowTextAligned(Element.ALIGN_LEFT, _message, x, y, rule.Rotation);
            canvas.EndText();
            PrintCommand.Logger?.Info($"[Watermark] Текст водяного знака записан в содержимое страницы {pageNumber}", nameof(CustomAction));
        }

        /// <summary>
        /// Falls back to the default rule when no rules are loaded. Otherwise it returns the first
        /// rule whose TitleBlockContains occurs in the title block name (ordinal, case-sensitive),
        /// then the first "*" rule, and finally the default. A rule with an empty
        /// TitleBlockContains matches every name in the first pass.
        /// </summary>
        private WatermarkRule GetRule(SheetRowItem sheet)
        {
            if (_watermarkRules == null || !_watermarkRules.Any())
            {
                PrintCommand.Logger?.Warn($"[Watermark] Правила водяного знака отсутствуют. Используется правило по умолчанию", nameof(GetRule));
                return GetDefaultWatermarkRule();
            }

            var rule = _watermarkRules.FirstOrDefault(r => sheet.TitleBlock.Name.Contains(r.TitleBlockContains));
            if (rule != null)
            {
                PrintCommand.Logger?.Info($"[Watermark] Для основной надписи \"{sheet.TitleBlock.Name}\" подобрано правило " +
                              $"по вхождению \"{rule.TitleBlockContains}\"", nameof(GetRule));
                return rule;
            }

            rule = _watermarkRules.FirstOrDefault(r => r.TitleBlockContains == "*");
            if (rule != null)
            {
                PrintCommand.Logger?.Info($"[Watermark] Для основной надписи \"{sheet.TitleBlock.Name}\" подобрано правило \"*\"", nameof(GetRule));
                return rule;
            }

            PrintCommand.Logger?.Warn($"[Watermark] Для основной надписи \"{sheet.TitleBlock.Name}\" не найдено подходящее правило и отсутствует " +
                          $"правило \"*\". Используется правило по умолчанию", nameof(GetRule));
            return GetDefaultWatermarkRule();
        }

        /// <summary>Получить правило по умолчанию</summary>
        /// <returns>Экземпляр <see cref="WatermarkRule"/></returns>
        private WatermarkRule GetDefaultWatermarkRule() =>
            new WatermarkRule(string.Empty, 185, 65, 0, BaseColor.Red, 5, "isocpeur.ttf");

        /// <summary>
        /// GetFontPath already swaps a missing file for arial.ttf. Creation uses Identity-H
        /// encoding with the font embedded. If it fails, the font is retried from the system
        /// arial.ttf unless that path already failed, in which case the original exception is
        /// rethrown. A failure of the retry also propagates.
        /// </summary>
        private static BaseFont GetFont(string fontFileName)
        {
            var fontPath = GetFontPath(fontFileName);
            PrintCommand.Logger?.Info($"[Watermark] Файл шрифта: \"{fontPath}\"", nameof(GetFont));
            try
            {
                return BaseFont.CreateFont(fontPath, BaseFont.IDENTITY_H, true);
            }
            catch (Exception exception)
            {
                PrintCommand.Logger?.Error($"[Watermark] Не удалось создать шрифт из файла \"{fontPath}\"", exception, nameof(GetFont));
                var arialPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf");
                if (string.Equals(fontPath, arialPath, StringComparison.OrdinalIgnoreCase))
                    throw;

                PrintCommand.Logger?.Warn($"[Watermark] Попытка создать шрифт из \"{arialPath}\"", nameof(GetFont));
                return BaseFont.CreateFont(arialPath, BaseFont.IDENTITY_H, true);
            }
        }

        private static string GetFontPath(string fontFileName)
        {
            // A null name becomes empty, so the path is the Fonts folder itself. File.Exists is
            // false for a folder, so this falls back to arial.
            var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), fontFileName ?? string.Empty);
            if (File.Exists(path))
                return path;
            
            PrintCommand.Logger?.Warn($"[Watermark] Файл шрифта \"{path}\" не найден. Будет использован шрифт arial.ttf", nameof(GetFontPath));
            // The existence of the fallback file is not checked here; GetFont reports any failure
            // when it creates the font.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "arial.ttf");
        }
    }
}
