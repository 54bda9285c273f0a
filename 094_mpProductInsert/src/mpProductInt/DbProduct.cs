namespace mpProductInt
{
    using System.Linq;
    using System.Xml.Linq;
    using norbeRa;

    /// <summary>
    /// Изделие: элемент документа базы данных с размерами вставленного объекта
    /// </summary>
    public class DbProduct
    {
        /// <summary>
        /// Документ изделия
        /// </summary>
        public DbDocument Document { get; set; }

        /// <summary>
        /// Элемент документа (строка его таблицы)
        /// </summary>
        public XElement Item { get; set; }

        /// <summary>
        /// Значение первого свойства элемента, по которому он находится в документе
        /// </summary>
        public string ItemName => Item?.Attribute("Prop1")?.Value;

        public double? Length { get; set; }

        public double? Diameter { get; set; }

        public double? Width { get; set; }

        public double? Height { get; set; }

        /// <summary>
        /// Масса (кг)
        /// </summary>
        public double? Mass { get; set; }

        /// <summary>
        /// Изделие по сохраненным в объекте данным; null, если документа или элемента больше нет в базе
        /// </summary>
        public static DbProduct GetProductFromSaved(MpProductToSave productToSave)
        {
            var document = DbDocument.LoadAll(productToSave.BaseName)
                .FirstOrDefault(d => d.Id == productToSave.DocumentId);
            var item = document?.Items.Elements("Item")
                .FirstOrDefault(i => i.Attribute("Prop1")?.Value == productToSave.ItemName);
            if (item == null)
                return null;

            return new DbProduct
            {
                Document = document,
                Item = item,
                Length = productToSave.Length,
                Diameter = productToSave.Diameter,
                Width = productToSave.Width,
                Height = productToSave.Height,
                Mass = productToSave.Mass
            };
        }
    }
}
