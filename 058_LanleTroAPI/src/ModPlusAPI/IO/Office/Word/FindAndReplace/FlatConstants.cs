namespace ModPlusAPI.IO.Office.Word.FindAndReplace
{
    using System.Xml.Linq;

    /// <summary>
    /// Имена элементов и атрибутов документа Word, с которыми работает поиск и замена текста
    /// </summary>
    internal static class FlatConstants
    {
        /// <summary>
        /// Атрибут xml:space элемента текста; значение "preserve" сохраняет пробелы по краям текста
        /// </summary>
        public static readonly XName TextSpaceAttributeName = XNamespace.Xml + "space";
    }
}
