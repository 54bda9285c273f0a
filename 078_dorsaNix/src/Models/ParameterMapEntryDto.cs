using System;
using ModPlusAPI.Abstractions;

namespace dorsaNix.Models
{
	/// <summary>
	/// Элемент, который связывает ключевое значение из параметра настройки и соответствующий параметр из ревита
	/// </summary>
	public class ParameterMapEntryDto : ICloneable<ParameterMapEntryDto>
	{
		/// <summary>
		/// Имя ключа
		/// </summary>
		public Enums.ParameterKeyName KeyName { get; set; }

		/// <summary>
		/// Идентификатор параметра
		/// </summary>
		public Guid Guid { get; set; }

		/// <summary>
		/// Имя используемого параметра
		/// </summary>
		public string UsedParameterName { get; set; }

		/// <summary>
		/// Создание независимой копии
		/// </summary>
		public ParameterMapEntryDto Clone()
		{
			// All members are values or strings, so a shallow member copy is enough to make the
			// clone independent.
			return new ParameterMapEntryDto
			{
				KeyName = KeyName,
				Guid = Guid,
				UsedParameterName = UsedParameterName
			};
		}
	}
}
