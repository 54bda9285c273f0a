namespace pelteTra.Model
{
    using System.Collections.Generic;
    using Autodesk.AutoCAD.DatabaseServices;

    /// <summary>
    /// Распознанная выноска: по ней строится мультивыноска
    /// </summary>
    public class RecognizedLeader
    {
        public double TextHeight { get; set; }

        /// <summary>
        /// Угол поворота текста в радианах
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// Рамка всех текстов выноски в системе, повернутой на <see cref="Rotation"/>
        /// </summary>
        public LocalBox TextBox { get; set; }

        public ObjectId TextLayerId { get; set; }

        public ObjectId LineLayerId { get; set; }

        public List<LeaderLine> Lines { get; } = new List<LeaderLine>();

        /// <summary>
        /// Примитивы, которые заменяет мультивыноска
        /// </summary>
        public List<Entity> ReplacedEntities { get; } = new List<Entity>();

        public TextAttachmentType Attachment { get; set; }

        /// <summary>
        /// Содержимое многострочного текста
        /// </summary>
        public string Contents { get; set; }
    }
}
