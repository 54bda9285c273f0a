/*
 * Removes colour from page content by rewriting colour-setting operators through a
 * PdfContentModifier, leaving any colour that matches an entry of ExcludeColors as it is. The
 * constructor binds each operator to a handler that receives the operands followed by the operator
 * literal. Each handler returns the replacement sequence, which again ends with an operator
 * literal. RGB and CMYK colours that are not excluded become either a gray of similar luminance or
 * black, depending on the grayscale flag, and are written with the RGB operators. CustomAction
 * runs the modifier over each page and, when ImageDiscoloration is set, also passes the page's
 * images to a render listener.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using iTextSharp.text.pdf.parser;
using Image = iTextSharp.text.Image;
using mideDor.Model;
using mideDor.Services.PdfActions.Utils;

namespace mideDor.Services.PdfActions
{
    /// <inheritdoc />
    /// <summary>
    /// Обесцвечивание
    /// </summary>
    public partial class DecolourizationWithExcludes : BasePdfAction
    {
        /// <summary>
        /// Sets the replacement for colours that are not excluded: true gives a gray of the same
        /// luminance, false gives black.
        /// </summary>
        private readonly bool _grayscale;
        /// <summary>
        /// One modifier serves every page and every form. Its handlers are instance methods, so
        /// they read ExcludeColors and _grayscale as they stand when each operator is met.
        /// </summary>
        private readonly PdfContentModifier _modifier = new PdfContentModifier();

        private readonly List<int> _convertedIndirectList = new List<int>();

        /// <summary>
        /// Цвета, которые нужно сохранить цветными
        /// </summary>
        public List<ExcludeableColor> ExcludeColors { get; set; } = new List<ExcludeableColor>();

        /// <summary>
        /// Обесцвечивание
        /// </summary>
        /// <param name="grayscale">Конвертировать в оттенки серого</param>
        public DecolourizationWithExcludes(bool grayscale)
        {
            this._grayscale = grayscale;

            // The gray handlers return their operands unchanged, so gray colours pass through
            // untouched.
            _modifier.RegisterOperator("G", SetStrokingGray);
            _modifier.RegisterOperator("g", SetNonStrokingGray);

            _modifier.RegisterOperator("RG", SetStrokingRGB);
            _modifier.RegisterOperator("rg", SetNonStrokingRGB);

            _modifier.RegisterOperator("K", SetStrokingCMYK);
            _modifier.RegisterOperator("k", SetNonStrokingCMYK);

            // Colour-space names are kept and numeric colour components are reset to zero, with no
            // exclude check.
            _modifier.RegisterOperator("CS", SetStrokingGeneral);
            _modifier.RegisterOperator("cs", SetNonStrokingGeneral);
            _modifier.RegisterOperator("SC", SetStrokingGeneral);
            _modifier.RegisterOperator("sc", SetNonStrokingGeneral);
            _modifier.RegisterOperator("SCN", SetStrokingGeneral);
            _modifier.RegisterOperator("scn", SetNonStrokingGeneral);

            _modifier.RegisterOperator("Do", Do);

            _modifier.RegisterOperator("l", SetLineTo);
            _modifier.RegisterOperator("re", SetReactangle);
        }

        /// <summary>
        /// Обесцвечивать изображения
        /// </summary>
        public bool ImageDiscoloration { get; set; }

        /// <summary>
        /// Выполнение действия
        /// </summary>
        protected override void CustomAction(PdfReader reader, PdfStamper stamper, int pageNumber, Model.SheetRowItem sheetRowItem)
        {
            // Content colours are rewritten before any image work. The image pass uses its own
            // parser and a listener bound to the stamper and this page number.
            _modifier.Modify(reader, pageNumber);
            if (ImageDiscoloration)
            {
                var processor = new PdfReaderContentParser(reader);
                var renderListener = new MakeGrayscaleImageRenderListener(stamper, pageNumber);
                processor.ProcessContent(pageNumber, renderListener);
            }
        }

        private bool IsKeepColor(BaseColor cr)
        {
            bool keep = false;

            // An empty ExcludeColors list keeps nothing, so every RGB and CMYK colour is
            // converted.
            foreach (ExcludeableColor exelcudeColor in ExcludeColors)
            {
                if (Equals(exelcudeColor, cr))
                {
                    keep = true;
                    break;
                }
            }

            return keep;
        }

        /// <summary>
        /// Returns at the first match, so duplicate entries in ExcludeColors change nothing.
        /// </summary>
        private bool IsKeepColor(CmykColor cmykColor)
        {
            foreach (ExcludeableColor excludeColor in ExcludeColors)
            {
                if (Equals(excludeColor, cmykColor))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Сравнение исключаемого цвета с RGB цветом
        /// </summary>
        /// <param name="excludeableColor"></param>
        /// <param name="baseColor"></param>
        /// <returns></returns>
        private bool Equals(ExcludeableColor excludeableColor, BaseColor baseColor)
        {
            // This is an exact integer match on all three components, with no tolerance.
            // BaseColor.R, G and B hold 0–255 values, so the exclude colours are compared on that
            // scale.
            return excludeableColor.Red == baseColor.R &&
                excludeableColor.Green == baseColor.G &&
                excludeableColor.Blue == baseColor.B;
        }

        /// <summary>
        /// Сравнение исключаемого цвета с CMYK цветом
        /// </summary>
        /// <param name="excludeableColor"></param>
        /// <param name="cmykColor"></param>
        /// <returns></returns>
        private bool Equals(ExcludeableColor excludeableColor, CmykColor cmykColor)
        {
            // CMYK colours are checked against the RGB exclude list by converting them first. A
            // CMYK colour is kept when its converted RGB equals an excluded colour.
            var baseColor = CMYKToRGB(cmykColor);

            return Equals(excludeableColor, baseColor);
        }

        /// <summary>
        /// Конвертер из CMYK в RGB
        /// </summary>
        /// <param name="cmykColor"></param>
        /// <returns></returns>
        private BaseColor CMYKToRGB(CmykColor cmykColor)
        {
            float c = cmykColor.Cyan;
            float m = cmykColor.Magenta;
            float y = cmykColor.Yellow;
            float k = cmykColor.Black;

            // The cast truncates. c = 0, m = 1, y = 1, k = 0 gives r = 255, g = 0, b = 0. With c =
            // 0 and k = 0.5, r is 255 × 0.5 = 127.5, which truncates to 127.
            int r = (int)(255 * (1 - c) * (1 - k));
            int g = (int)(255 * (1 - m) * (1 - k));
            int b = (int)(255 * (1 - y) * (1 - k));

            return new BaseColor(r, g, b);
        }

        /// <summary>
        /// Конвертер из CMYK в grayscale.
        /// т.е. RGB конвертим в grayscale.
        /// </summary>
        /// <param name="cmykColor"></param>
        /// <returns></returns>
        private BaseColor CMYKToGray(CmykColor cmykColor)
        {
            float c = cmykColor.Cyan;
            float m = cmykColor.Magenta;
            float y = cmykColor.Yellow;
            float k = cmykColor.Black;

            // Each ink is added to black, capped at 1 and then inverted. Example: c = 0, m = 1, y
            // = 1, k = 0 gives 1, 0, 0, then a gray of 0.30, and newValue = (int)76.5 = 76.
            float tempC = 1 - Math.Min(1, c + k);
            float tempM = 1 - Math.Min(1, m + k);
            float tempY = 1 - Math.Min(1, y + k);

            float grayscale = 0.30f * tempC + 0.59f * tempM + 0.11f * tempY;
            var newValue = (int)(grayscale * 255);

            return new BaseColor(newValue, newValue, newValue);
        }

        /// <summary>
        /// Используем заливку контура. например черный.
        ///  G- Вызов величины
        ///  0 - любое значение от 0(черный) до 1.0(белый)
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="operands"></param>
        /// <returns></returns>
        private List<PdfObject> SetStrokingGray(PdfLiteral oper, List<PdfObject> operands)
        {
            return operands;
        }

        /// <summary>
        /// Оставляет серый цвет заливки без изменений
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="operands"></param>
        /// <returns></returns>
        private List<PdfObject> SetNonStrokingGray(PdfLiteral oper, List<PdfObject> operands)
        {
            return operands;
        }

        private List<PdfObject> SetStrokingRGB(PdfLiteral oper, List<PdfObject> operands)
        {
            var rgb = operands;

            // The operands are read as PdfNumber in the 0–1 range. BaseColor turns them into bytes
            // for the exclude check, while the gray is computed from the raw floats.
            float red = ((PdfNumber)rgb[0]).FloatValue;
            float green = ((PdfNumber)rgb[1]).FloatValue;
            float blue = ((PdfNumber)rgb[2]).FloatValue;

            var cr = new BaseColor(red, green, blue);

            if (IsKeepColor(cr))
            {
                return operands;
            }

            if (_grayscale)
            {
                // Luminance uses weights 0.30, 0.59 and 0.11 and is clamped to 0–1, so pure red
                // (1, 0, 0) gives 0.30. The gray is written back as three equal RG components, so
                // the colour stays RGB.
                float gray = 0.30f * red + 0.59f * green + 0.11f * blue;
                float newGray = gray < 0 ? 0 : gray > 1 ? 1 : gray;

                return new List<PdfObject>(4)
                {
                    new PdfNumber(newGray),
                    new PdfNumber(newGray),
                    new PdfNumber(newGray),
                    new PdfLiteral("RG"),
                };
            }
            // Without grayscale, every stroking colour that is not excluded becomes black.
            return new List<PdfObject>(4)
            {
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfLiteral("RG"),
            };
        }

        /// <summary>
        /// красные, зелёные, синие компоненты цвета
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="operands"></param>
        /// <returns></returns>
        private List<PdfObject> SetNonStrokingRGB(PdfLiteral oper, List<PdfObject> operands)
        {
            var rgb = operands;

            // This is the same conversion as the stroking case, but for the fill colour, and the
            // result is written back with the lowercase rg operator.
            float red = ((PdfNumber)rgb[0]).FloatValue;
            float green = ((PdfNumber)rgb[1]).FloatValue;
            float blue = ((PdfNumber)rgb[2]).FloatValue;

            var cr = new BaseColor(red, green, blue);

            if (IsKeepColor(cr))
            {
                return operands;
            }

            if (_grayscale)
            {
                float gray = 0.30f * red + 0.59f * green + 0.11f * blue;
                float newGray = gray < 0 ? 0 : gray > 1 ? 1 : gray;
                return new List<PdfObject>(4)
                {
                    new PdfNumber(newGray),
                    new PdfNumber(newGray),
                    new PdfNumber(newGray),
                    new PdfLiteral("rg"),
                };
            }
            return new List<PdfObject>(4)
            {
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfLiteral("rg"),
            };
        }

        /// <summary>
        /// используется при обводке.
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="operands"></param>
        /// <returns></returns>
        private List<PdfObject> SetStrokingCMYK(PdfLiteral oper, List<PdfObject> operands)
        {
            var cmyk = operands;

            var tempC = (PdfNumber)cmyk[0];
            var tempM = (PdfNumber)cmyk[1];
            var tempY = (PdfNumber)cmyk[2];
            var tempK = (PdfNumber)cmyk[3];

            var cmykColor = new CmykColor(tempC.FloatValue, tempM.FloatValue, tempY.FloatValue, tempK.FloatValue);

            if (IsKeepColor(cmykColor))
            {
                return operands;
            }

            if (_grayscale)
            {
                // The gray bytes are divided back into 0–1 and written with RG. A four-operand K
                // is thereby replaced by a three-operand RGB operator, and 76 becomes 76 / 255 ≈
                // 0.298.
                var util = CMYKToGray(cmykColor);
                return new List<PdfObject>(4)
                {
                    new PdfNumber(util.R / 255f),
                    new PdfNumber(util.G / 255f),
                    new PdfNumber(util.B / 255f),
                    new PdfLiteral("RG"),
                };
            }
            // Black is also written as RGB here, not as CMYK.
            return new List<PdfObject>(4)
            {
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfLiteral("RG"),
            };
        }

        /// <summary>
        /// используется при заливке.
        /// </summary>
        /// <param name="oper"></param>
        /// <param name="operands"></param>
        /// <returns></returns>
        private List<PdfObject> SetNonStrokingCMYK(PdfLiteral oper, List<PdfObject> operands)
        {
            var cmyk = operands;
            var tempC = (PdfNumber)cmyk[0];
            var tempM = (PdfNumber)cmyk[1];
            var tempY = (PdfNumber)cmyk[2];
            var tempK = (PdfNumber)cmyk[3];

            // The CMYK components are taken as the raw operand floats, in C, M, Y, K order.
            var cmykColor = new CmykColor(tempC.FloatValue, tempM.FloatValue, tempY.FloatValue, tempK.FloatValue);

            if (IsKeepColor(cmykColor))
            {
                return operands;
            }

            if (_grayscale)
            {
                // This is the fill counterpart of the stroking case: k is replaced by rg with
                // three equal gray components.
                var util = CMYKToGray(cmykColor);
                return new List<PdfObject>(4)
                {
                    new PdfNumber(util.R / 255f),
                    new PdfNumber(util.G / 255f),
                    new PdfNumber(util.B / 255f),
                    new PdfLiteral("rg")
                };
            }
            return new List<PdfObject>(4)
            {
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfNumber(0),
                new PdfLiteral("rg")
            };
        }

        /// with parameters such as Pantone references
        private List<PdfObject> SetStrokingGeneral(PdfLiteral oper, List<PdfObject> operands)
        {
            var _operands = operands;
            // The modifier puts the operator literal last in the operand list, so it is taken from
            // there and appended again after the rewritten components.
            var endOperands = (PdfLiteral)_operands[_operands.Count - 1];
            // Each numeric component is written as zero and name operands are kept, so the
            // operand count still matches the current colour space.
            var result = new List<PdfObject>(_operands.Count);
            for (int i = 0; i < _operands.Count - 1; i++)
                result.Add(_operands[i] is PdfNumber ? new PdfNumber(0) : _operands[i]);
            result.Add(endOperands);
            return result;
        }

        private List<PdfObject> SetNonStrokingGeneral(PdfLiteral oper, List<PdfObject> operands) =>
            SetStrokingGeneral(oper, operands);

        private void Do_Form(PdfStream stream)
        {
            // A form XObject's content is rewritten with the same handlers against the form's own
            // Resources dictionary, and the new bytes then replace the stream's data.
            PdfDictionary resources = stream.GetAsDict(PdfName.Resources);
            var contentBytes = ContentByteUtils.GetContentBytesFromContentObject(stream);
            contentBytes = _modifier.Modify(contentBytes, resources);

            // Only PrStream supports SetData, so the cast assumes the form came from a parsed
            // file.
            var prStream = stream as PrStream;
            prStream.SetData(contentBytes);
        }

        private List<PdfObject> SetLineTo(PdfLiteral oper, List<PdfObject> operands)
        {
            // Line and rectangle operators are rebuilt from their own operand objects, so paths
            // are written back with the same coordinates.
            var x = (PdfNumber)operands[0];
            var y = (PdfNumber)operands[1];

            return new List<PdfObject>(3)
                {
                    x,
                    y,
                    new PdfLiteral("l")
                };
        }

        private List<PdfObject> SetReactangle(PdfLiteral oper, List<PdfObject> operands)
        {
            // Only the first four operands are carried over, followed by a new re literal in place
            // of the incoming one.
            var x = (PdfNumber)operands[0];
            var y = (PdfNumber)operands[1];
            var width = (PdfNumber)operands[2];
            var height = (PdfNumber)operands[3];

            return new List<PdfObject>(5)
            {
                x,
                y,
                width,
                height,
                new PdfLiteral("re")
            };
        }
    }
}
