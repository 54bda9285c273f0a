using Teigha.Colors;
using Teigha.DatabaseServices;
using Teigha.Geometry;

namespace peldeNia.Models
{
    /// <summary>
    /// Данные стиля выноски
    /// </summary>
    public class MLeaderStyleData
    {
        /// <summary>
        /// TextAttachmentDirection
        /// </summary>
        public TextAttachmentDirection TextAttachmentDirection { get; set; }

        /// <summary>
        /// BreakSize
        /// </summary>
        public double BreakSize { get; set; }

        /// <summary>
        /// Scale
        /// </summary>
        public double Scale { get; set; }

        /// <summary>
        /// BlockConnectionType
        /// </summary>
        public BlockConnectionType BlockConnectionType { get; set; }

        /// <summary>
        /// EnableBlockRotation
        /// </summary>
        public bool EnableBlockRotation { get; set; }

        /// <summary>
        /// BlockRotation
        /// </summary>
        public double BlockRotation { get; set; }

        /// <summary>
        /// EnableBlockScale
        /// </summary>
        public bool EnableBlockScale { get; set; }

        /// <summary>
        /// BlockScale
        /// </summary>
        public Scale3d BlockScale { get; set; }

        /// <summary>
        /// BlockColor
        /// </summary>
        public Color BlockColor { get; set; }

        /// <summary>
        /// EnableFrameText
        /// </summary>
        public bool EnableFrameText { get; set; }

        /// <summary>
        /// TextHeight
        /// </summary>
        public double TextHeight { get; set; }

        /// <summary>
        /// TextColor
        /// </summary>
        public Color TextColor { get; set; }

        /// <summary>
        /// ContentType
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>
        /// TextAlignAlwaysLeft
        /// </summary>
        public bool TextAlignAlwaysLeft { get; set; }

        /// <summary>
        /// TextAlignmentType
        /// </summary>
        public TextAlignmentType TextAlignmentType { get; set; }

        /// <summary>
        /// TextAngleType
        /// </summary>
        public TextAngleType TextAngleType { get; set; }

        /// <summary>
        /// TextAttachmentType
        /// </summary>
        public TextAttachmentType TextAttachmentType { get; set; }

        /// <summary>
        /// ArrowSize
        /// </summary>
        public double ArrowSize { get; set; }

        /// <summary>
        /// ArrowSymbolId
        /// </summary>
        public ObjectId ArrowSymbolId { get; set; }

        /// <summary>
        /// DoglegLength
        /// </summary>
        public double DoglegLength { get; set; }

        /// <summary>
        /// EnableDogleg
        /// </summary>
        public bool EnableDogleg { get; set; }

        /// <summary>
        /// LandingGap
        /// </summary>
        public double LandingGap { get; set; }

        /// <summary>
        /// EnableLanding
        /// </summary>
        public bool EnableLanding { get; set; }

        /// <summary>
        /// LeaderLineWeight
        /// </summary>
        public LineWeight LeaderLineWeight { get; set; }

        /// <summary>
        /// LeaderLineTypeId
        /// </summary>
        public ObjectId LeaderLineTypeId { get; set; }

        /// <summary>
        /// LeaderLineColor
        /// </summary>
        public Color LeaderLineColor { get; set; }

        /// <summary>
        /// LeaderLineType
        /// </summary>
        public LeaderType LeaderLineType { get; set; }

        /// <summary>
        /// SecondSegmentAngleConstraint
        /// </summary>
        public AngleConstraint SecondSegmentAngleConstraint { get; set; }

        /// <summary>
        /// FirstSegmentAngleConstraint
        /// </summary>
        public AngleConstraint FirstSegmentAngleConstraint { get; set; }

        /// <summary>
        /// MaxLeaderSegmentsPoints
        /// </summary>
        public int MaxLeaderSegmentsPoints { get; set; }

        /// <summary>
        /// DrawLeaderOrderType
        /// </summary>
        public DrawLeaderOrderType DrawLeaderOrderType { get; set; }

        /// <summary>
        /// DrawMLeaderOrderType
        /// </summary>
        public DrawMLeaderOrderType DrawMLeaderOrderType { get; set; }

        /// <summary>
        /// Annotative
        /// </summary>
        public AnnotativeStates Annotative { get; set; }

        /// <summary>
        /// HasSaveVersionOverride
        /// </summary>
        public bool HasSaveVersionOverride { get; set; }

        /// <summary>
        /// TextStyleId
        /// </summary>
        public ObjectId TextStyleId { get; set; }

        /// <summary>
        /// DefaultMTextHeight
        /// </summary>
        public double? DefaultMTextHeight { get; set; }

        /// <summary>
        /// DefaultMTextContents
        /// </summary>
        public string DefaultMTextContents { get; set; }
    }
}
