namespace mprMaterialManager.Models
{
    using System;
    using System.ComponentModel;
    using Autodesk.Revit.DB.Visual;

    /// <summary>Описание свойства ассета для <see cref="RenderAppearanceWrapper"/>: имя, тип и значение свойства</summary>
    public class AssetPropertyWrapper : PropertyDescriptor
    {
        private readonly AssetProperty _assetProperty;
        private readonly System.Reflection.PropertyInfo _valueProperty;

        /// <summary>Initializes a new instance of the <see cref="AssetPropertyWrapper"/> class.</summary>
        /// <param name="assetProperty">Свойство ассета</param>
        public AssetPropertyWrapper(AssetProperty assetProperty)
            : base(assetProperty.Name, Array.Empty<Attribute>())
        {
            _assetProperty = assetProperty;

            // Each kind of asset property keeps its value in its own typed Value property.
            _valueProperty = assetProperty.GetType().GetProperty("Value");
        }

        /// <inheritdoc />
        public override Type ComponentType => typeof(RenderAppearanceWrapper);

        /// <inheritdoc />
        public override bool IsReadOnly => true;

        /// <inheritdoc />
        public override Type PropertyType => _valueProperty?.PropertyType ?? _assetProperty.GetType();

        /// <inheritdoc />
        public override bool CanResetValue(object component) => false;

        /// <inheritdoc />
        public override object GetValue(object component) => _valueProperty?.GetValue(_assetProperty);

        /// <inheritdoc />
        public override void ResetValue(object component)
        {
        }

        /// <inheritdoc />
        public override void SetValue(object component, object value) => throw new NotSupportedException();

        /// <inheritdoc />
        public override bool ShouldSerializeValue(object component) => false;
    }
}
