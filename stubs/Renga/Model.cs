// Stand-in of the Renga API for running the add-ins here: models, their objects and the object types.
namespace Renga
{
    using System;

    public interface IModel
    {
        int Id { get; }

        IModelObjectCollection GetObjects();

        /// <summary>
        /// The unique id of the object with the id, or an empty Guid when the model has no such object.
        /// </summary>
        Guid GetUniqueIdFromId(int id);
    }

    public interface IModelObjectCollection
    {
        int Count { get; }

        IModelObject GetByIndex(int index);

        /// <summary>
        /// The object with the id, or null.
        /// </summary>
        IModelObject GetById(int id);

        /// <summary>
        /// The ids of the objects (an array of int).
        /// </summary>
        Array GetIds();
    }

    public interface IModelObject
    {
        int Id { get; }

        Guid UniqueId { get; }

        /// <summary>
        /// One of <see cref="EntityTypes"/>.
        /// </summary>
        Guid ObjectType { get; }

        string Name { get; }

        IPropertyContainer GetProperties();

        IParameterContainer GetParameters();

        IQuantityContainer GetQuantities();
    }

    public interface IObjectWithMaterial
    {
        int MaterialId { get; }
    }

    public interface IObjectWithLayeredMaterial
    {
        LayeredMaterialIdGroupPair GetLayeredMaterialIdGroupPair();
    }

    /// <summary>
    /// The types of model objects, one Guid property each.
    /// </summary>
    public static class EntityTypes
    {
        public static Guid UndefinedObject => Guid.Empty;

        public static Guid Level => new Guid("e9fe890b-63de-4f0b-b17b-207974258b9b");

        public static Guid Wall => new Guid("40f2f3e4-217c-406c-b6a1-83f001fe425c");
    }
}

namespace Renga.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A model held in memory: the project's own, or a drawing or assembly of it.
    /// </summary>
    public class Model : IModel, IEntity, IModelObjectCollection
    {
        private readonly List<ModelObject> _objects = new List<ModelObject>();

        public Model(Project project, int id, string name)
        {
            Project = project;
            Id = id;
            Name = name;
        }

        public Project Project { get; }

        public int Id { get; }

        public string Name { get; }

        public IReadOnlyList<ModelObject> Objects => _objects;

        public int Count => _objects.Count;

        public void AddObject(ModelObject modelObject)
        {
            modelObject.Model = this;
            _objects.Add(modelObject);
        }

        public IModelObjectCollection GetObjects() => this;

        public Guid GetUniqueIdFromId(int id) => _objects.FirstOrDefault(o => o.Id == id)?.UniqueId ?? Guid.Empty;

        public IModelObject GetByIndex(int index) => _objects[index];

        public IModelObject GetById(int id) => _objects.FirstOrDefault(o => o.Id == id);

        public Array GetIds() => _objects.Select(o => o.Id).ToArray();
    }

    /// <summary>
    /// A model object with its parameters, properties and quantities.
    /// </summary>
    public class ModelObject : IModelObject, IObjectWithMaterial, IObjectWithLayeredMaterial
    {
        public ModelObject()
        {
            Parameters = new ParameterContainer(this);
            Properties = new PropertyContainer(this);
        }

        public Model Model { get; internal set; }

        public int Id { get; set; }

        public Guid UniqueId { get; set; } = Guid.NewGuid();

        public Guid ObjectType { get; set; }

        public string Name { get; set; }

        public int MaterialId { get; set; }

        public LayeredMaterialIdGroupPair LayeredMaterial { get; set; }

        public ParameterContainer Parameters { get; }

        public PropertyContainer Properties { get; }

        public QuantityContainer Quantities { get; } = new QuantityContainer();

        public IPropertyContainer GetProperties() => Properties;

        public IParameterContainer GetParameters() => Parameters;

        public IQuantityContainer GetQuantities() => Quantities;

        public LayeredMaterialIdGroupPair GetLayeredMaterialIdGroupPair() => LayeredMaterial;

        /// <summary>
        /// Notes a change to this object in the running operation of its project.
        /// </summary>
        internal void Change(Action undo) => Model?.Project.Change(undo);
    }
}
