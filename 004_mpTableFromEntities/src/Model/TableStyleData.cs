/*
 * Holds a table style's name and database id for selection; only Name goes into XML, so a
 * deserialized instance keeps the Null id that the parameterless constructor sets.
 */
using Autodesk.AutoCAD.DatabaseServices;
using System.Xml.Serialization;

namespace mpTableFromEntities.Model
{
    public class TableStyleData
    {
        public TableStyleData()
        {
            Name = string.Empty;
            Id = ObjectId.Null;
        }

        public TableStyleData(string name, ObjectId id)
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }

        [XmlIgnore]
        public ObjectId Id { get; set; }
    }
}
