// Stand-in of the Renga API for running the add-ins here: the project, its operations, drawings, assemblies and materials.
namespace Renga
{
    public interface IProject
    {
        IModel Model { get; }

        IEntityCollection Drawings2 { get; }

        IEntityCollection Assemblies { get; }

        IMaterialManager MaterialManager { get; }

        ILayeredMaterialManager LayeredMaterialManager { get; }

        /// <summary>
        /// An operation that changes the model with the given id as one undoable step.
        /// </summary>
        IOperation CreateOperationWithUndo(int modelId);
    }

    public interface IOperation
    {
        void Start();

        void Apply();

        void Rollback();
    }

    public interface IEntity
    {
        int Id { get; }

        string Name { get; }
    }

    public interface IEntityCollection
    {
        int Count { get; }

        IEntity GetByIndex(int index);

        /// <summary>
        /// The entity with the id, or null.
        /// </summary>
        IEntity GetById(int id);
    }

    public interface IMaterial
    {
        string Name { get; }
    }

    public interface IMaterialManager
    {
        /// <summary>
        /// The material with the id, or null.
        /// </summary>
        IMaterial GetMaterial(int id);
    }

    public interface ILayeredMaterial
    {
        string Name { get; }
    }

    public interface ILayeredMaterialManager
    {
        /// <summary>
        /// The layered material of the pair, or null.
        /// </summary>
        ILayeredMaterial GetLayeredMaterialByIdGroupPair(LayeredMaterialIdGroupPair idGroupPair);
    }

    /// <summary>
    /// Names a layered material by its id and the id of its group.
    /// </summary>
    public struct LayeredMaterialIdGroupPair
    {
        public int Id;
        public int GroupId;
    }
}

namespace Renga.Host
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// A project held in memory: the model, the drawings and assemblies (each a model of its own) and
    /// the materials. Its objects change only inside a started operation.
    /// </summary>
    public class Project : IProject
    {
        private Operation _operation;

        public Project()
        {
            Model = new Model(this, 1, "Model");
        }

        public Model Model { get; }

        public EntityCollection Drawings { get; } = new EntityCollection();

        public EntityCollection Assemblies { get; } = new EntityCollection();

        public MaterialManager Materials { get; } = new MaterialManager();

        public LayeredMaterialManager LayeredMaterials { get; } = new LayeredMaterialManager();

        IModel IProject.Model => Model;

        IEntityCollection IProject.Drawings2 => Drawings;

        IEntityCollection IProject.Assemblies => Assemblies;

        IMaterialManager IProject.MaterialManager => Materials;

        ILayeredMaterialManager IProject.LayeredMaterialManager => LayeredMaterials;

        public IOperation CreateOperationWithUndo(int modelId) => new Operation(this);

        /// <summary>
        /// Notes a change to the model, with the action that takes it back if the operation rolls back.
        /// </summary>
        internal void Change(Action undo)
        {
            if (_operation == null)
                throw new InvalidOperationException("The model is changed only inside a started operation.");
            _operation.Undo.Add(undo);
        }

        private class Operation : IOperation
        {
            private readonly Project _project;

            public Operation(Project project) => _project = project;

            public List<Action> Undo { get; } = new List<Action>();

            public void Start()
            {
                if (_project._operation != null)
                    throw new InvalidOperationException("Another operation is running.");
                _project._operation = this;
            }

            public void Apply() => End();

            public void Rollback()
            {
                for (var i = Undo.Count - 1; i >= 0; i--)
                    Undo[i]();
                End();
            }

            private void End()
            {
                if (_project._operation != this)
                    throw new InvalidOperationException("The operation is not running.");
                _project._operation = null;
                Undo.Clear();
            }
        }
    }

    public class EntityCollection : IEntityCollection
    {
        private readonly List<IEntity> _entities = new List<IEntity>();

        public int Count => _entities.Count;

        public void Add(IEntity entity) => _entities.Add(entity);

        public IEntity GetByIndex(int index) => _entities[index];

        public IEntity GetById(int id) => _entities.FirstOrDefault(e => e.Id == id);
    }

    public class Material : IMaterial, ILayeredMaterial
    {
        public int Id { get; set; }

        public int GroupId { get; set; }

        public string Name { get; set; }
    }

    public class MaterialManager : List<Material>, IMaterialManager
    {
        public IMaterial GetMaterial(int id) => Find(m => m.Id == id);
    }

    public class LayeredMaterialManager : List<Material>, ILayeredMaterialManager
    {
        public ILayeredMaterial GetLayeredMaterialByIdGroupPair(LayeredMaterialIdGroupPair idGroupPair) =>
            Find(m => m.Id == idGroupPair.Id && m.GroupId == idGroupPair.GroupId);
    }
}
