using System.Collections.Generic;
using System.Collections.ObjectModel;
using dorsaNix.Enums;
using ModPlusAPI.Mvvm;
using Autodesk.Revit.DB;
using System;

namespace dorsaNix.Models
{
	/// <summary>
	/// Элемент, который связывает ключевое значение из параметра настройки и соответствующий параметр из ревита
	/// </summary>
	public class ParameterMapEntry : ObservableObject
	{
		private string _name;
		private string _parameterType;
		private string _description;
		private bool _exists;
		private UsedParameter _usedParameter;
		private bool _isEnabled = true;

		/// <summary>
		/// Элемент, который связывает ключевое значение из параметра настройки и соответствующий параметр из ревита
		/// </summary>
		/// <param name="keyName">Имя ключа</param>
		public ParameterMapEntry(ParameterKeyName keyName)
		{
			KeyName = keyName;
			AllowableParameters = new ObservableCollection<UsedParameter>();
		}

		/// <summary>
		/// Изменение параметра, который будет использован
		/// </summary>
		public event EventHandler<UsedParameter> UsedParameterChanging;

		/// <summary>
		/// Имя ключа
		/// </summary>
		public ParameterKeyName KeyName { get; }

		/// <summary>
		/// Дополнительный параметр?
		/// </summary>
		public bool IsAdditional => KeyName.ToString().StartsWith("Additional_");

		/// <summary>
		/// Наименование параметра, отображаемое в интерфейсе для настройки
		/// </summary>
		public string Name
		{
			get => _name;
			set
			{
				if (_name == value)
					return;

				_name = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Отображаемое значение типа разрешенного параметра
		/// </summary>
		public string ParameterType
		{
			get => _parameterType;
			set
			{
				if (_parameterType == value)
					return;

				_parameterType = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Описание назначения параметра
		/// </summary>
		public string Description
		{
			get => _description;
			set
			{
				if (_description == value)
					return;

				_description = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Присутствует ли он в документе
		/// </summary>
		public bool Exists
		{
			get => _exists;
			set
			{
				if (_exists == value)
					return;

				_exists = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Разрешённые для использования параметры
		/// </summary>
		public ObservableCollection<UsedParameter> AllowableParameters { get; }

		/// <summary>
		/// Все разрешенные параметры независимо от типа.
		/// Для сопоставления параметров из файла настроек с реальными
		/// </summary>
		public List<UsedParameter> AllAllowableParameters { get; set; }

		/// <summary>
		/// Используемый параметр
		/// </summary>
		public UsedParameter UsedParameter
		{
			get => _usedParameter;
			set
			{
				// The check is skipped while the current value is null, so assigning null over
				// null still raises the event and the change notification.
				if (_usedParameter != null && _usedParameter.Equals(value))
					return;

				// Subscribers receive the outgoing parameter, raised before the field is replaced,
				// so they can still see or release the previous choice.
				OnUsedParameterChanging(_usedParameter);

				_usedParameter = value;
				OnPropertyChanged();
			}
		}

		/// <summary>
		/// Возможность выбора элемента
		/// </summary>
		public bool IsEnabled
		{
			get => _isEnabled;
			set
			{
				if (_isEnabled == value)
					return;

				_isEnabled = value;
				OnPropertyChanged();
			}
		}

		private void OnUsedParameterChanging(UsedParameter usedParameter)
		{
			UsedParameterChanging?.Invoke(this, usedParameter);
		}
	}
}
