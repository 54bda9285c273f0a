using System.Collections.Generic;
using elveRa.Enums;

namespace elveRa.Models.States
{
    /// <summary>
    /// Собранные настройки для дальнейшего применения
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(DimensionConfigurationState))]
    [System.Xml.Serialization.XmlInclude(typeof(ElevationConfigurationState))]
    [System.Xml.Serialization.XmlInclude(typeof(TagConfigurationState))]
    public abstract class AnnotationConfigurationState
    {
        /// <summary>
        /// Base for the dimension, elevation and tag settings; the XmlInclude attributes let
        /// XmlSerializer write and read the concrete subclasses through this abstract type when
        /// presets are saved.
        /// </summary>
        protected AnnotationConfigurationState()
        {
            // Defaults to measuring from the crop box, so a fresh state has a defined offset
            // origin before the user picks one.
            OffsetFrom = AnnotateOffsetFrom.FromCropBox;
            // Starts empty rather than null so Clone and IsEmpty can enumerate it without a null
            // check.
            CategoryConfigurationStates = new List<CategoryConfigurationState>();
        }

        /// <summary>
        /// Следует ли создавать аннотации
        /// </summary>
        public bool Proceed { get; set; }

        /// <summary>
        /// Смещение от
        /// </summary>
        public AnnotateOffsetFrom OffsetFrom { get; set; }

        /// <summary>
        /// Список записей для конфигурации каждой категории
        /// </summary>
        public List<CategoryConfigurationState> CategoryConfigurationStates { get; set; }
    }
}
