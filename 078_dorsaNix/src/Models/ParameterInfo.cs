using Autodesk.Revit.DB;
using System;

namespace dorsaNix.Models
{
	/// <summary>
	/// Ифнормации об общих параметрах
	/// </summary>
	public class ParameterInfo
	{
		/// <summary>
		/// Ключ имени параметра (.ini - файл)
		/// </summary>
		public Enums.ParameterKeyName KeyName { get; set; }

		/// <summary>
		/// Дополнительный параметр?
		/// </summary>
		public bool IsAdditional => KeyName.ToString().StartsWith("Additional_");
		
		/// <summary>
		/// Имя параметра
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Тип параметра
		/// </summary>
		public ForgeTypeId ParameterType { get; set; }

		/// <summary>
		/// Отображаемое значение для типа
		/// </summary>
		public string ParameterTypeDisplayString { get; set; }

		/// <summary>
		/// Группа параметра
		/// </summary>
		public BuiltInParameterGroup ParameterGroup { get; set; }

		/// <summary>
		/// GUID параметра
		/// </summary>
		public Guid Guid { get; set; }

		/// <summary>
		/// Пользовательский?
		/// </summary>
		public bool UserModifiable { get; set; }

		/// <summary>
		/// Описание параметра
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Видимость параметра
		/// </summary>
		public bool Visible { get; set; }

		/// <summary>
		/// Разрешать совместное использование на экземпляре для нескольких групп, категорий или семейств
		/// </summary>
		public bool SetAllowableBetweenGroups { get; set; }

		/// <summary>
		/// Может ли общий параметр быть использован для этого параметра
		/// </summary>
		public bool CanBeUsed(SharedParameterElement sharedParameterElement)
		{
			var definition = sharedParameterElement.GetDefinition();
			// A shared parameter fits only when its data type matches exactly; its name is not
			// checked.
			if (definition != null && definition.GetDataType() == ParameterType)
				return true;

			return false;
		}
	}
}
