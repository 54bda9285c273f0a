/*
 * Converts multileader styles between MLeaderStyle, MLeaderStyleData and an "MLeaderStyle" XML
 * element, following the same pattern as LayerService. ToData snapshots a style, including the
 * height and contents of its default MText. ToXml writes the scalar settings as attributes,
 * referenced objects by name, and colors by ACI index only, then nests a text style element and an
 * "MText" child. GetMLeaderStyleData reads the attributes back with fixed defaults, but it does
 * not read the nested text style into TextStyleId. CreateStyle and ApplyTo copy the data onto a
 * style and build a new default MText from the stored height and contents.
 */
namespace peldeNia.Services;

using Models;
using Standards;
using Teigha.Colors;
using Teigha.DatabaseServices;
using System.Xml.Linq;
using System.Globalization;
using Teigha.Geometry;

/// <summary>
/// Операции с выноской-указателем
/// </summary>
public static class MultiLeaderService
{
    /// <summary>
    /// Получить данные стиля выноски-указателя
    /// </summary>
    public static MLeaderStyleData? ToData(this MLeaderStyle? mLeaderStyle)
    {
        // A null style gives null, which matches the nullable parameter.
        if (mLeaderStyle == null)
            return null;

        var data = new MLeaderStyleData
        {
            TextAttachmentDirection = mLeaderStyle.TextAttachmentDirection,
            BreakSize = mLeaderStyle.BreakSize,
            Scale = mLeaderStyle.Scale,
            BlockConnectionType = mLeaderStyle.BlockConnectionType,
            EnableBlockRotation = mLeaderStyle.EnableBlockRotation,
            BlockRotation = mLeaderStyle.BlockRotation,
            EnableBlockScale = mLeaderStyle.EnableBlockScale,
            BlockScale = mLeaderStyle.BlockScale,
            BlockColor = mLeaderStyle.BlockColor,
            EnableFrameText = mLeaderStyle.EnableFrameText,
            TextHeight = mLeaderStyle.TextHeight,
            TextColor = mLeaderStyle.TextColor,
            ContentType = mLeaderStyle.ContentType,
            TextAlignAlwaysLeft = mLeaderStyle.TextAlignAlwaysLeft,
            TextAlignmentType = mLeaderStyle.TextAlignmentType,
            TextAngleType = mLeaderStyle.TextAngleType,
            TextAttachmentType = mLeaderStyle.TextAttachmentType,

            ArrowSize = mLeaderStyle.ArrowSize,
            ArrowSymbolId = mLeaderStyle.ArrowSymbolId,
            DoglegLength = mLeaderStyle.DoglegLength,
            EnableDogleg = mLeaderStyle.EnableDogleg,
            LandingGap = mLeaderStyle.LandingGap,
            EnableLanding = mLeaderStyle.EnableLanding,
            LeaderLineWeight = mLeaderStyle.LeaderLineWeight,
            LeaderLineTypeId = mLeaderStyle.LeaderLineTypeId,
            LeaderLineColor = mLeaderStyle.LeaderLineColor,
            LeaderLineType = mLeaderStyle.LeaderLineType,
            SecondSegmentAngleConstraint = mLeaderStyle.SecondSegmentAngleConstraint,
            FirstSegmentAngleConstraint = mLeaderStyle.FirstSegmentAngleConstraint,
            MaxLeaderSegmentsPoints = mLeaderStyle.MaxLeaderSegmentsPoints,
            DrawLeaderOrderType = mLeaderStyle.DrawLeaderOrderType,
            DrawMLeaderOrderType = mLeaderStyle.DrawMLeaderOrderType,
            Annotative = mLeaderStyle.Annotative,
            HasSaveVersionOverride = mLeaderStyle.HasSaveVersionOverride,

            TextStyleId = mLeaderStyle.TextStyleId,
        };

        // When the style has no default MText, DefaultMTextHeight and DefaultMTextContents keep
        // their initial values.
        var defaultMText = mLeaderStyle.DefaultMText;
        if (defaultMText != null)
        {
            data.DefaultMTextHeight = defaultMText.TextHeight;
            data.DefaultMTextContents = defaultMText.Contents;
        }

        return data;
    }

    /// <summary>
    /// Преобразовать в XML-элемент
    /// </summary>
    public static XElement ToXml(this MLeaderStyleData mLeaderStyleData, TextStyleData? textStyleData)
    {
        // Enums are written by name and bools as "true"/"false". GetMLeaderStyleData reads them
        // back with Enum.TryParse and bool.TryParse.
        var element = new XElement("MLeaderStyle");
        element.SetAttributeValue("TextAttachmentDirection", mLeaderStyleData.TextAttachmentDirection);
        element.SetAttributeValue("BreakSize", mLeaderStyleData.BreakSize);
        element.SetAttributeValue("Scale", mLeaderStyleData.Scale);
        element.SetAttributeValue("BlockConnectionType", mLeaderStyleData.BlockConnectionType);
        element.SetAttributeValue("EnableBlockRotation", mLeaderStyleData.EnableBlockRotation);
        element.SetAttributeValue("BlockRotation", mLeaderStyleData.BlockRotation);
        element.SetAttributeValue("EnableBlockScale", mLeaderStyleData.EnableBlockScale);
        // The scale is packed as "x,y,z" using the invariant culture, so a decimal comma never
        // collides with the separator. For example, Scale3d(1, 2.5, 1) becomes "1,2.5,1", which
        // GetMLeaderStyleData splits on ','.
        element.SetAttributeValue("BlockScale", FormattableString.Invariant($"{mLeaderStyleData.BlockScale.X},{mLeaderStyleData.BlockScale.Y},{mLeaderStyleData.BlockScale.Z}"));
        // Only the ACI index is kept for this and the other two colors. GetMLeaderStyleData
        // rebuilds each one with ColorMethod.ByAci, so an RGB or book color does not survive the
        // round trip.
        element.SetAttributeValue("BlockColor", mLeaderStyleData.BlockColor.ColorIndex);
        element.SetAttributeValue("EnableFrameText", mLeaderStyleData.EnableFrameText);
        element.SetAttributeValue("TextHeight", mLeaderStyleData.TextHeight);
        element.SetAttributeValue("TextColor", mLeaderStyleData.TextColor.ColorIndex);
        element.SetAttributeValue("ContentType", mLeaderStyleData.ContentType);
        element.SetAttributeValue("TextAlignAlwaysLeft", mLeaderStyleData.TextAlignAlwaysLeft);
        element.SetAttributeValue("TextAlignmentType", mLeaderStyleData.TextAlignmentType);
        element.SetAttributeValue("TextAngleType", mLeaderStyleData.TextAngleType);
        element.SetAttributeValue("TextAttachmentType", mLeaderStyleData.TextAttachmentType);

        element.SetAttributeValue("ArrowSize", mLeaderStyleData.ArrowSize);
        // The arrow block id is stored as a block name and resolved back with GetArrowObjectId
        // when reading.
        element.SetAttributeValue("ArrowSymbolId", mLeaderStyleData.ArrowSymbolId.GetArrowBlockName());
        element.SetAttributeValue("DoglegLength", mLeaderStyleData.DoglegLength);
        element.SetAttributeValue("EnableDogleg", mLeaderStyleData.EnableDogleg);
        element.SetAttributeValue("LandingGap", mLeaderStyleData.LandingGap);
        element.SetAttributeValue("EnableLanding", mLeaderStyleData.EnableLanding);
        element.SetAttributeValue("LeaderLineWeight", mLeaderStyleData.LeaderLineWeight);
        // The leader linetype id is written as its linetype name, and
        // StandardHelpers.GetLineTypeObjectId turns it back into an id.
        element.SetAttributeValue("LeaderLineTypeId", mLeaderStyleData.LeaderLineTypeId.GetLineTypeName());
        element.SetAttributeValue("LeaderLineColor", mLeaderStyleData.LeaderLineColor.ColorIndex);
        element.SetAttributeValue("LeaderLineType", mLeaderStyleData.LeaderLineType);
        element.SetAttributeValue("SecondSegmentAngleConstraint", mLeaderStyleData.SecondSegmentAngleConstraint);
        element.SetAttributeValue("FirstSegmentAngleConstraint", mLeaderStyleData.FirstSegmentAngleConstraint);
        element.SetAttributeValue("MaxLeaderSegmentsPoints", mLeaderStyleData.MaxLeaderSegmentsPoints);
        element.SetAttributeValue("DrawLeaderOrderType", mLeaderStyleData.DrawLeaderOrderType);
        element.SetAttributeValue("DrawMLeaderOrderType", mLeaderStyleData.DrawMLeaderOrderType);
        element.SetAttributeValue("Annotative", mLeaderStyleData.Annotative);
        element.SetAttributeValue("HasSaveVersionOverride", mLeaderStyleData.HasSaveVersionOverride);
        // Explicit textStyleData takes precedence. Otherwise the text style is looked up from
        // TextStyleId. When neither exists, no text style child is added.
        if (textStyleData == null)
        {
            if (mLeaderStyleData.TextStyleId != ObjectId.Null)
                element.Add(TextServise.ToXml(mLeaderStyleData.TextStyleId.GetTextStyleByObjectId()));
        }
        else
            element.Add(textStyleData.ToXml());

        // The MText child is always added. Null height or contents leave that attribute out, so a
        // null height reads back as 2.5, not null.
        var mTextElement = new XElement("MText");
        mTextElement.SetAttributeValue("TextHeight", mLeaderStyleData.DefaultMTextHeight);
        mTextElement.SetAttributeValue("Contents", mLeaderStyleData.DefaultMTextContents);

        element.Add(mTextElement);
        return element;
    }

    /// <summary>
    /// Получить данные выноски
    /// </summary>
    public static MLeaderStyleData GetMLeaderStyleData(this XElement element)
    {
        MLeaderStyleData data = new MLeaderStyleData();
        // A missing or unparsable value falls back to a fixed default: 2 points, break size 3.75,
        // scale 1, rotation 0, text height 2.5, arrow 4, dogleg 8, landing gap 2.
        data.MaxLeaderSegmentsPoints = int.TryParse(element.Attribute("MaxLeaderSegmentsPoints")?.Value, out int n) ? n : 2;
        // Values are parsed in the invariant culture with group separators allowed. For example,
        // "1,000" parses as 1000.
        data.BreakSize = double.TryParse(element.Attribute("BreakSize")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double d) ? d : 3.75;
        data.Scale = double.TryParse(element.Attribute("Scale")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 1.0;
        data.BlockRotation = double.TryParse(element.Attribute("BlockRotation")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 0.0;
        data.TextHeight = double.TryParse(element.Attribute("TextHeight")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 2.5;
        data.ArrowSize = double.TryParse(element.Attribute("ArrowSize")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 4;
        data.DoglegLength = double.TryParse(element.Attribute("DoglegLength")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 8;
        data.LandingGap = double.TryParse(element.Attribute("LandingGap")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d) ? d : 2;

        // The pattern !TryParse || b defaults to true. A missing or unparsable value gives true,
        // and only an explicit "false" gives false. This applies to block rotation, block scale,
        // dogleg and landing. The && form used for the other three flags defaults to false.
        data.EnableBlockRotation = !bool.TryParse(element.Attribute("EnableBlockRotation")?.Value, out bool b) || b;
        data.EnableBlockScale = !bool.TryParse(element.Attribute("EnableBlockScale")?.Value, out b) || b;
        data.EnableFrameText = bool.TryParse(element.Attribute("EnableFrameText")?.Value, out b) && b;
        data.TextAlignAlwaysLeft = bool.TryParse(element.Attribute("TextAlignAlwaysLeft")?.Value, out b) && b;
        data.EnableDogleg = !bool.TryParse(element.Attribute("EnableDogleg")?.Value, out b) || b;
        data.EnableLanding = !bool.TryParse(element.Attribute("EnableLanding")?.Value, out b) || b;
        data.HasSaveVersionOverride = bool.TryParse(element.Attribute("HasSaveVersionOverride")?.Value, out b) && b;

        // A missing or unknown Annotative value becomes NotApplicable.
        data.Annotative = Enum.TryParse(element.Attribute("Annotative")?.Value, out AnnotativeStates annotativeStates)
            ? annotativeStates
            : AnnotativeStates.NotApplicable;
        // short.Parse("0") is simply 0, so a missing or unparsable color attribute gives ACI index
        // 0 for all three colors.
        data.BlockColor = Color.FromColorIndex(ColorMethod.ByAci, short.TryParse(element.Attribute("BlockColor")?.Value, out short s) ? s : short.Parse("0"));
        data.TextColor = Color.FromColorIndex(ColorMethod.ByAci, short.TryParse(element.Attribute("TextColor")?.Value, out s) ? s : short.Parse("0"));
        data.LeaderLineColor = Color.FromColorIndex(ColorMethod.ByAci, short.TryParse(element.Attribute("LeaderLineColor")?.Value, out s) ? s : short.Parse("0"));
        // A missing or unknown leader lineweight becomes ByBlock, not ByLineWeightDefault as in
        // layers.
        data.LeaderLineWeight = Enum.TryParse(element.Attribute("LeaderLineWeight")?.Value, out LineWeight lw) ? lw : LineWeight.ByBlock;
        // The linetype name is resolved back to an ObjectId. A missing attribute passes null.
        data.LeaderLineTypeId = StandardHelpers.GetLineTypeObjectId(element.Attribute("LeaderLineTypeId")?.Value);
        data.TextAttachmentDirection = Enum.TryParse(element.Attribute("TextAttachmentDirection")?.Value, out TextAttachmentDirection tad)
            ? tad
            : TextAttachmentDirection.TextAttachmentDirectionHorizontal;
        data.BlockConnectionType = Enum.TryParse(element.Attribute("BlockConnectionType")?.Value, out BlockConnectionType bct)
            ? bct
            : BlockConnectionType.ConnectExtents;
        data.ContentType = Enum.TryParse(element.Attribute("ContentType")?.Value, out ContentType ct)
            ? ct
            : ContentType.MTextContent;
        data.TextAlignmentType = Enum.TryParse(element.Attribute("TextAlignmentType")?.Value, out TextAlignmentType tat)
            ? tat
            : TextAlignmentType.LeftAlignment;
        data.TextAngleType = Enum.TryParse(element.Attribute("TextAngleType")?.Value, out TextAngleType tat1)
            ? tat1
            : TextAngleType.HorizontalAngle;
        data.TextAttachmentType = Enum.TryParse(element.Attribute("TextAttachmentType")?.Value, out TextAttachmentType tat2)
            ? tat2
            : TextAttachmentType.AttachmentMiddleOfTop;
        data.LeaderLineType = Enum.TryParse(element.Attribute("LeaderLineType")?.Value, out LeaderType lt)
            ? lt
            : LeaderType.StraightLeader;
        data.SecondSegmentAngleConstraint = Enum.TryParse(element.Attribute("SecondSegmentAngleConstraint")?.Value, out AngleConstraint ac)
            ? ac
            : AngleConstraint.None;
        data.FirstSegmentAngleConstraint = Enum.TryParse(element.Attribute("FirstSegmentAngleConstraint")?.Value, out ac)
            ? ac
            : AngleConstraint.None;
        data.DrawLeaderOrderType = Enum.TryParse(element.Attribute("DrawLeaderOrderType")?.Value, out DrawLeaderOrderType dlot)
            ? dlot
            : DrawLeaderOrderType.DrawLeaderHeadFirst;
        data.DrawMLeaderOrderType = Enum.TryParse(element.Attribute("DrawMLeaderOrderType")?.Value, out DrawMLeaderOrderType dmlot)
            ? dmlot
            : DrawMLeaderOrderType.DrawLeaderFirst;

        // The arrow block name is resolved to an ObjectId, with "Dimblk" passed as the helper's
        // second argument.
        data.ArrowSymbolId = StandardHelpers.GetArrowObjectId(element.Attribute("ArrowSymbolId")?.Value, "Dimblk");

        // A missing attribute makes every bs?.Value chain null, so each axis defaults to 1.0. A
        // present value with fewer than three comma parts throws IndexOutOfRangeException; for
        // example, "2,2" fails at index 2.
        var bs = element.Attribute("BlockScale");
        data.BlockScale = new Scale3d(
            double.TryParse(bs?.Value.Split(',')[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var xs) ? xs : 1.0,
            double.TryParse(bs?.Value.Split(',')[1], NumberStyles.Float, CultureInfo.InvariantCulture, out xs) ? xs : 1.0,
            double.TryParse(bs?.Value.Split(',')[2], NumberStyles.Float, CultureInfo.InvariantCulture, out xs) ? xs : 1.0);

        // Without an MText child both defaults are null. With one, a missing height becomes 2.5
        // and missing contents stay null.
        var mText = element.Element("MText");
        if (mText == null)
        {
            data.DefaultMTextHeight = null;
            data.DefaultMTextContents = null;
        }
        else
        {
            data.DefaultMTextHeight = double.TryParse(mText.Attribute("TextHeight")?.Value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out xs) ? xs : 2.5;
            data.DefaultMTextContents = mText.Attribute("Contents")?.Value;
        }

        return data;
    }

    /// <summary>
    /// Создать стиль из данных
    /// </summary>
    public static MLeaderStyle CreateStyle(this MLeaderStyleData mLeaderStyleData)
    {
        // A fresh style receives every field through ApplyTo, so nothing here depends on the
        // style's own defaults beyond what ApplyTo leaves untouched.
        var mLeaderStyle = new MLeaderStyle();
        mLeaderStyleData.ApplyTo(mLeaderStyle);

        return mLeaderStyle;
    }

    /// <summary>
    /// Применить данные выноски к стилю
    /// </summary>
    public static void ApplyTo(this MLeaderStyleData mLeaderStyleData, MLeaderStyle destinationStyle)
    {
        // Every data field is copied onto the destination, overwriting its current settings.
        destinationStyle.TextAttachmentDirection = mLeaderStyleData.TextAttachmentDirection;
        destinationStyle.BreakSize = mLeaderStyleData.BreakSize;
        destinationStyle.Scale = mLeaderStyleData.Scale;
        destinationStyle.BlockConnectionType = mLeaderStyleData.BlockConnectionType;
        destinationStyle.EnableBlockRotation = mLeaderStyleData.EnableBlockRotation;
        destinationStyle.BlockRotation = mLeaderStyleData.BlockRotation;
        destinationStyle.EnableBlockScale = mLeaderStyleData.EnableBlockScale;
        destinationStyle.BlockScale = mLeaderStyleData.BlockScale;
        destinationStyle.BlockColor = mLeaderStyleData.BlockColor;
        destinationStyle.EnableFrameText = mLeaderStyleData.EnableFrameText;
        destinationStyle.TextHeight = mLeaderStyleData.TextHeight;
        destinationStyle.TextColor = mLeaderStyleData.TextColor;
        destinationStyle.ContentType = mLeaderStyleData.ContentType;
        destinationStyle.TextAlignAlwaysLeft = mLeaderStyleData.TextAlignAlwaysLeft;
        destinationStyle.TextAlignmentType = mLeaderStyleData.TextAlignmentType;
        destinationStyle.TextAngleType = mLeaderStyleData.TextAngleType;
        destinationStyle.TextAttachmentType = mLeaderStyleData.TextAttachmentType;
        // The destination's default MText is replaced by a new object built from the stored height
        // and contents.
        destinationStyle.DefaultMText = mLeaderStyleData.CreateDefaultMText();

        destinationStyle.ArrowSize = mLeaderStyleData.ArrowSize;
        destinationStyle.ArrowSymbolId = mLeaderStyleData.ArrowSymbolId;
        destinationStyle.DoglegLength = mLeaderStyleData.DoglegLength;
        destinationStyle.EnableDogleg = mLeaderStyleData.EnableDogleg;
        destinationStyle.LandingGap = mLeaderStyleData.LandingGap;
        destinationStyle.EnableLanding = mLeaderStyleData.EnableLanding;
        destinationStyle.LeaderLineWeight = mLeaderStyleData.LeaderLineWeight;
        destinationStyle.LeaderLineTypeId = mLeaderStyleData.LeaderLineTypeId;
        destinationStyle.LeaderLineColor = mLeaderStyleData.LeaderLineColor;
        destinationStyle.LeaderLineType = mLeaderStyleData.LeaderLineType;
        destinationStyle.SecondSegmentAngleConstraint = mLeaderStyleData.SecondSegmentAngleConstraint;
        destinationStyle.FirstSegmentAngleConstraint = mLeaderStyleData.FirstSegmentAngleConstraint;
        destinationStyle.MaxLeaderSegmentsPoints = mLeaderStyleData.MaxLeaderSegmentsPoints;
        destinationStyle.DrawLeaderOrderType = mLeaderStyleData.DrawLeaderOrderType;
        destinationStyle.DrawMLeaderOrderType = mLeaderStyleData.DrawMLeaderOrderType;
        destinationStyle.Annotative = mLeaderStyleData.Annotative;
        destinationStyle.HasSaveVersionOverride = mLeaderStyleData.HasSaveVersionOverride;
        // TextStyleId is assigned as stored. After an XML round trip it holds whatever
        // GetMLeaderStyleData left, because that method does not read the nested text style.
        destinationStyle.TextStyleId = mLeaderStyleData.TextStyleId;
    }

    /// <summary>
    /// Builds the MText assigned as a style's default. A null height or null/empty contents leave
    /// that property at the new MText's own value.
    /// </summary>
    private static MText CreateDefaultMText(this MLeaderStyleData mLeaderStyleData)
    {
        var mText = new MText();
        if (mLeaderStyleData.DefaultMTextHeight != null)
            mText.TextHeight = mLeaderStyleData.DefaultMTextHeight.Value;
        if (!string.IsNullOrEmpty(mLeaderStyleData.DefaultMTextContents))
            mText.Contents = mLeaderStyleData.DefaultMTextContents;

        return mText;
    }
}
