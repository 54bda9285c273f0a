/*
 * Holds one numbering configuration as bindable properties: how objects are searched, sorted,
 * filtered and numbered, the start value, step, prefix and suffix, and which object types are
 * allowed. Setters also notify the derived properties that depend on them, such as
 * IsValidStartValue and the preview IteratedString. Setting StartValue detects a numbering method
 * from the text through AlphabetHelper. A ForcedNumberingMethod other than None overrides that
 * detected method whenever NumberingMethod is read. SetFilterData rebuilds the layer, color,
 * layout and block lists from the current drawing, carrying over checked states kept in
 * FilterStorage. Clone produces a copy with those lists deep-copied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using mpNumbering.Enum;
using mpNumbering.Helpers;
using mpNumbering.Model;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.DatabaseServices;
using System.Xml.Serialization;

namespace mpNumbering
{
	public class UserConfiguration : ObservableObject, ICloneable<UserConfiguration>
	{
		/// <summary>
		/// None means no override; any other value is what NumberingMethod returns in place of the
		/// detected method.
		/// </summary>
		private NumberingMethod _forcedNumberingMethod = NumberingMethod.None;
		private SearchMethod _searchMethod;
		private SortMethod _sortMethod;
		private NumberingMethod _numberingMethod;
		private ReplacementMethod _replacementMethod;
		private BlockAttributePositionMethod _blockAttributePositionMethod;

		private string _startValue = "1";
		private string _configurationName = "Конфигурация";
		
		private bool _isLeadingZerosNeeded;
		private int _leadingZerosRank = 2;
		
		private double _step = 1;
		private double _filterDistance = 1;
		
		private bool _isMinMaxNeeded;
		private double _minValue = 1;
		private double _maxValue = 10;
		
		private bool _isTailingZeroSupressionNeeded;
		private string _prefix = string.Empty;
		private string _suffix = string.Empty;
		private string _alphabetString = string.Empty;
		
		/// <summary>
		/// Every object type starts allowed, so IsAnyObjectTypeSelected starts true.
		/// </summary>
		private bool _isDbTextAlloved = true;
		private bool _isMTextAlloved = true;
		private bool _isBlockAttributeAlloved = true;
		private bool _isDimensionAlloved = true;
		private bool _isMLeaderAlloved = true;

		private bool _layerFilterNeeded;
		private bool _colorFilterNeeded;
		private bool _isReverseSorting;
		private bool _layoutFilterNeeded;
		private bool _blockAttributeFilterNeeded;
		
		/// <summary>
		/// These five derived flags are computed from the search method, so each is notified for
		/// bindings to refresh.
		/// </summary>
		public SearchMethod SearchMethod
		{
			get => _searchMethod;
			set
			{
				_searchMethod = value;
				OnPropertyChanged(nameof(SearchMethod));
				OnPropertyChanged(nameof(IsRangeBasedFiltering));
				OnPropertyChanged(nameof(IsTableMode));
				OnPropertyChanged(nameof(IsNonStandartMethod));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
				OnPropertyChanged(nameof(IsLayoutFilterAllowed));
			}
		}

		/// <summary>
		/// Only stored and notified; no derived property depends on it here.
		/// </summary>
		public SortMethod SortMethod { get => _sortMethod; set { _sortMethod = value; OnPropertyChanged(nameof(SortMethod)); } }

		public BlockAttributePositionMethod BlockAttributePositionMethod
		{
			get => _blockAttributePositionMethod;
			set
			{
				_blockAttributePositionMethod = value; 
				OnPropertyChanged(nameof(BlockAttributePositionMethod));
			}
		}

		public NumberingMethod NumberingMethod
		{
			// Example: detected Number with forced None reads as Number; with forced
			// AlphabetCustom it reads as AlphabetCustom whatever was detected.
			get => ForcedNumberingMethod == NumberingMethod.None ? _numberingMethod : _forcedNumberingMethod;
			set
			{
				_numberingMethod = value;
				// A numeric method clears any forced interpretation, and because this goes through
				// the ForcedNumberingMethod setter, its notifications fire as well.
				if (value == NumberingMethod.Number)
				{
					ForcedNumberingMethod = NumberingMethod.None;
					OnPropertyChanged(nameof(ForcedNumberingMethod));
					OnPropertyChanged(nameof(ForcedLanguageLocalization));
				}

				OnPropertyChanged(nameof(NumberingMethod));
				OnPropertyChanged(nameof(IsNumberMode));
				OnPropertyChanged(nameof(IsValidStartValue));
				OnPropertyChanged(nameof(IsCustomAlphabetMode));
				OnPropertyChanged(nameof(IteratedString));
				// ForcedLanguageLocalization follows the effective NumberingMethod, so it is
				// refreshed for any method other than None.
				if (value != NumberingMethod.None)
				{
					OnPropertyChanged(nameof(ForcedLanguageLocalization));
				}
			}
		}

		/// <summary>
		/// Метод принудительной интерпретации начального значения.
		/// </summary>
		public NumberingMethod ForcedNumberingMethod
		{
			get => _forcedNumberingMethod;
			set
			{
				_forcedNumberingMethod = value;
				OnPropertyChanged(nameof(ForcedNumberingMethod));
				OnPropertyChanged(nameof(IsNumberMode));
				OnPropertyChanged(nameof(IsCustomAlphabetMode));
				OnPropertyChanged(nameof(NumberingMethod));
				OnPropertyChanged(nameof(IsValidStartValue));
				OnPropertyChanged(nameof(ForcedLanguageLocalization));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public ReplacementMethod ReplacementMethod
		{
			get => _replacementMethod;
			set
			{
				_replacementMethod = value; 
				OnPropertyChanged(nameof(ReplacementMethod));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		/// <summary>
		/// Plain auto-property, so changing it raises no notification.
		/// </summary>
		public TableNumerationMethod TableNumerationMethod { get; set; }

		/// <summary>
		/// Нумерация с использованием чисел.
		/// Дополнительно учитывается ForcedNumberingMethod
		/// </summary>
		public bool IsNumberMode => NumberingMethod is NumberingMethod.Number
			|| NumberingMethod == NumberingMethod.None && ForcedNumberingMethod == NumberingMethod.None;

		/// <summary>
		/// Uses the effective method, so a forced AlphabetCustom also turns this on.
		/// </summary>
		public bool IsCustomAlphabetMode => NumberingMethod == NumberingMethod.AlphabetCustom;

		/// <summary>
		/// True for either distance-based search method; the other search methods leave it false.
		/// </summary>
		public bool IsRangeBasedFiltering => SearchMethod is SearchMethod.ByDistanceFromPoint or SearchMethod.ByClosestPointToCurveDistance;

		public bool IsTableMode => SearchMethod == SearchMethod.TableSearch;

		public bool IsNonStandartMethod => SearchMethod == SearchMethod.ByUserPick
		                                   || SearchMethod == SearchMethod.TableSearch;
		
		/// <summary>
		/// Проверка, можно ли начальное значение обработать каким-либо алфавитом
		/// </summary>
		public bool IsValidStartValue
		{
			// Checked in order. With a forced method other than None and AlphabetCustom, the
			// result is only whether the detected method equals the forced one. Otherwise, in
			// custom mode, the start value must be buildable from AlphabetString. Otherwise any
			// effective method except None passes. Example: forced None and detected Number
			// returns true; detected None returns false.
			get
			{
				// Принудительное назначение алфавита для начального значения
				var isForceAllowed = ForcedNumberingMethod != NumberingMethod.None
				                     && ForcedNumberingMethod != NumberingMethod.AlphabetCustom;
				var isForceMatch = _numberingMethod == _forcedNumberingMethod;
				var isCustomMatch = IsCustomAlphabetMode;
				var isValid = AlphabetHelper.IsStringCreateableByAlphabet(StartValue, GetCustomAlphabet());

				// Если для начального значения использовать какую-либо локализацию вместо той, которая найдена, то
				// начальное значение должно быть создаваемо рассчётом из этой локализации
				if (isForceAllowed)
				{
					return isForceMatch;
				}

				// Также, у нас есть возможность использования пользовательского алфавита
				if (isCustomMatch)
				{
					return isValid;
				}

				return NumberingMethod != NumberingMethod.None;
			}
		}

		/// <summary>
		/// Table search counts as a selection even when every object type is turned off.
		/// </summary>
		public bool IsAnyObjectTypeSelected => IsDBTextAlloved 
		                                       || IsMTextAlloved 
		                                       || IsBlockAttributeAlloved 
		                                       || IsDimensionAlloved 
		                                       || IsMLeaderAlloved 
		                                       || IsTableMode;

		/// <summary>
		/// Only the first character decides. Example: "a1" gives true, while "A1", "1", null or
		/// whitespace give false.
		/// </summary>
		public bool IsLowerCase
		{
			get
			{
				if (!string.IsNullOrWhiteSpace(StartValue))
					return char.IsLower(StartValue[0]);
				return false;
			}
		}

		/// <summary>
		/// The layout filter exists only for SearchMethod.All; IsLayoutFilterEnabled also requires
		/// the user's flag.
		/// </summary>
		public bool IsLayoutFilterAllowed => SearchMethod == SearchMethod.All;

		public bool IsLayoutFilterEnabled => IsLayoutFilterAllowed && LayoutFilterNeeded;

		/// <summary>
		/// Each allowed-type setter also notifies IsAnyObjectTypeSelected, because that property
		/// ORs these flags.
		/// </summary>
		public bool IsDBTextAlloved
		{
			get => _isDbTextAlloved;
			set
			{
				_isDbTextAlloved = value;
				OnPropertyChanged(nameof(IsDBTextAlloved));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
			}
		}

		public bool IsMTextAlloved
		{
			get => _isMTextAlloved;
			set
			{
				_isMTextAlloved = value;
				OnPropertyChanged(nameof(IsMTextAlloved));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
			}
		}

		public bool IsBlockAttributeAlloved
		{
			get => _isBlockAttributeAlloved;
			set
			{
				_isBlockAttributeAlloved = value;
				OnPropertyChanged(nameof(IsBlockAttributeAlloved));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
			}
		}

		public bool IsDimensionAlloved
		{
			get => _isDimensionAlloved;
			set
			{
				_isDimensionAlloved = value;
				OnPropertyChanged(nameof(IsDimensionAlloved));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
			}
		}

		public bool IsMLeaderAlloved
		{
			get => _isMLeaderAlloved;
			set
			{
				_isMLeaderAlloved = value;
				OnPropertyChanged(nameof(IsMLeaderAlloved));
				OnPropertyChanged(nameof(IsAnyObjectTypeSelected));
			}
		}

		public bool LayerFilterNeeded { get => _layerFilterNeeded; set { _layerFilterNeeded = value; OnPropertyChanged(nameof(LayerFilterNeeded)); } }

		public bool ColorFilterNeeded { get => _colorFilterNeeded; set { _colorFilterNeeded = value; OnPropertyChanged(nameof(ColorFilterNeeded)); } }

		public bool LayoutFilterNeeded { get => _layoutFilterNeeded; set { _layoutFilterNeeded = value; OnPropertyChanged(nameof(LayoutFilterNeeded)); } }

		public bool BlockAttributeFilterNeeded { get => _blockAttributeFilterNeeded; set { _blockAttributeFilterNeeded = value; OnPropertyChanged(nameof(BlockAttributeFilterNeeded)); } }

		public bool IsReverseSorting { get => _isReverseSorting; set { _isReverseSorting = value; OnPropertyChanged(nameof(IsReverseSorting)); } }

		/// <summary>
		/// From here on, numeric and text settings notify IteratedString so the preview is rebuilt.
		/// </summary>
		public bool IsMinMaxNeeded
		{
			get => _isMinMaxNeeded;
			set
			{
				_isMinMaxNeeded = value;
				OnPropertyChanged(nameof(IsMinMaxNeeded));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public bool IsTailingZeroSupressionNeeded
		{
			get => _isTailingZeroSupressionNeeded;
			set
			{
				_isTailingZeroSupressionNeeded = value;
				OnPropertyChanged(nameof(IsTailingZeroSupressionNeeded));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public bool IsLeadingZerosNeeded
		{
			get => _isLeadingZerosNeeded;
			set
			{
				_isLeadingZerosNeeded = value;
				OnPropertyChanged(nameof(IsLeadingZerosNeeded));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public int LeadingZerosRank
		{
			get => _leadingZerosRank;
			set
			{
				_leadingZerosRank = value;
				OnPropertyChanged(nameof(LeadingZerosRank));
				OnPropertyChanged(nameof(IteratedString));
			}
		}


		public double FilterDistance
		{
			get => _filterDistance;
			set
			{
				_filterDistance = value;
				OnPropertyChanged(nameof(FilterDistance));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public double Step
		{
			get => _step;
			set
			{
				_step = value;
				OnPropertyChanged(nameof(Step));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public string ConfigurationName
		{
			get => _configurationName;
			set
			{
				// An unchanged name is ignored to avoid a redundant notification.
				if (value == _configurationName) return;
				_configurationName = value;
				OnPropertyChanged(nameof(ConfigurationName));
			}
		}

		public string StartValue
		{
			get => _startValue;
			set
			{
				// The field is written first so that detection and the notifications below see the
				// new text.
				_startValue = value;

				// Подбор подходящего метода интерпритации алфавита
				NumberingMethod = AlphabetHelper.FindAlphabetForString(_startValue);

				OnPropertyChanged(nameof(StartValue));
				OnPropertyChanged(nameof(NumberingMethod));
				OnPropertyChanged(nameof(IsValidStartValue));
				OnPropertyChanged(nameof(IsNumberMode));
				OnPropertyChanged(nameof(IsCustomAlphabetMode));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		/// <summary>
		/// Демонстрационная строка, содержащая в себе значения шага и приставок
		/// </summary>
		public string IteratedString => NumberingHelper.GetPreviewString(5);

		public double MinValue
		{
			get => _minValue;
			set
			{
				_minValue = value;
				OnPropertyChanged(nameof(MinValue));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public double MaxValue
		{
			get => _maxValue;
			set
			{
				_maxValue = value;
				OnPropertyChanged(nameof(MaxValue));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public string Prefix
		{
			get => _prefix;
			set
			{
				_prefix = value;
				OnPropertyChanged(nameof(Prefix));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public string Suffix
		{
			get => _suffix;
			set
			{
				_suffix = value;
				OnPropertyChanged(nameof(Suffix));
				OnPropertyChanged(nameof(IteratedString));
			}
		}

		public string AlphabetString
		{
			get => _alphabetString;
			set
			{
				_alphabetString = value;
				OnPropertyChanged(nameof(AlphabetString));
				OnPropertyChanged(nameof(IteratedString));
				// The alphabet decides whether a custom-alphabet start value is valid.
				OnPropertyChanged(nameof(IsValidStartValue));
			}
		}

		/// <summary>
		/// Built from the effective NumberingMethod, so it reflects a forced method when one is
		/// set.
		/// </summary>
		public string ForcedLanguageLocalization =>
			AlphabetHelper.GetLocalizationForNumberingMethod(NumberingMethod);

		/// <summary>
		/// Возвращает список типов объектов, выбранных пользователем.
		/// </summary>
		/// <param name="ignoreUserSettings">Игнорирование выбора пользователя, возвращает все типы выбранных объектов.
		/// Необходимо для выделения на чертеже объектов, соответствующих установленным шаблонам.</param>
		/// <returns></returns>
		public List<Type> GetTextObjectTypes(bool ignoreUserSettings = false)
		{
			// A type is added when its flag is on or when ignoreUserSettings is true. The
			// non-short-circuit `|` gives the same result as `||` for these booleans. With
			// ignoreUserSettings true the list holds 13 types: DBText, MText, BlockReference,
			// AttributeReference, the eight dimension types and MLeader.
			var returnValue = new List<Type>();

			if (IsDBTextAlloved | ignoreUserSettings) returnValue.Add(typeof(DBText));
			if (IsMTextAlloved | ignoreUserSettings) returnValue.Add(typeof(MText));
			if (IsBlockAttributeAlloved | ignoreUserSettings)
			{
				// Attribute numbering needs both the block reference and its attribute reference
				// types.
				returnValue.Add(typeof(BlockReference));
				returnValue.Add(typeof(AttributeReference));
			}

			if (IsDimensionAlloved | ignoreUserSettings) returnValue.AddRange(GetDimensionTypes());
			if (IsMLeaderAlloved | ignoreUserSettings) returnValue.Add(typeof(MLeader));

			return returnValue;
		}

		/// <summary>
		/// A new list is created on each call, so a caller can change it without affecting other
		/// calls.
		/// </summary>
		public List<Type> GetDimensionTypes()
		{
			return new List<Type>()
			{
				typeof(RotatedDimension),
				typeof(AlignedDimension),
				typeof(Point3AngularDimension),
				typeof(LineAngularDimension2),
				typeof(ArcDimension),
				typeof(DiametricDimension),
				typeof(OrdinateDimension),
				typeof(RadialDimension)
			};
		}

		/// <summary>
		/// These filter lists are skipped by XML serialization and are refilled from the drawing by
		/// SetFilterData.
		/// </summary>
		[XmlIgnore]
		public List<ColorData> ColorData { get; set; } = new List<ColorData>();

		[XmlIgnore]
		public List<LayerData> LayerData { get; set; } = new List<LayerData>();

		[XmlIgnore]
		public List<LayoutData> LayoutData { get; set; } = new List<LayoutData>();

		[XmlIgnore]
		public List<BlockData> BlockData { get; set; } = new List<BlockData>();
		
		/// <summary>
		/// One entry per character of AlphabetString, in order and with duplicates kept; an empty
		/// string gives an empty list.
		/// </summary>
		public List<char> GetCustomAlphabet() => AlphabetString.ToCharArray().ToList();

		/// <summary>
		/// Установка-синхронизация доступных вариантов фильтрации
		/// </summary>
		public void SetFilterData()
		{
			// Each step clears and refills the existing list object instead of replacing it, so
			// anything holding a reference to these lists sees the new contents.
			SetLayerData();
			SetColorData();
			SetLayoutData();
			SetBlockData();
		}

		private void SetColorData()
		{
			var colorData = ColorData;
			var parentalColorData = FilterStorage.ColorData;

			// 1. Поиск доступных объектов
			var colors = EntityHelper.GetTextObjectsColors();
			
			// 1.1 Сортировка для отображения более логично
			colors.Sort(new Comparers.ColorComparer());

			// Colors are sorted by the comparer first, so the list is built in display order. Each
			// starts unchecked, and if FilterStorage holds an equal entry by ColorData equality,
			// that entry's checked state is copied.
			var newColorData = new List<ColorData>();
			for (var i = 0; i < colors.Count; i++)
			{
				// Получение элемента коллекции
				var color = colors[i];
				var colorName = GetColorName(color);
				var personalColorData = new ColorData(color, colorName, false);

				// Поиск статуса из ранее выбранных значений
				if (parentalColorData.Contains(personalColorData))
				{
					personalColorData.IsChecked = parentalColorData[parentalColorData.IndexOf(personalColorData)].IsChecked;
					newColorData.Add(personalColorData);
				}
				else
				{
					newColorData.Add(personalColorData);
				}
			}

			// Собираем итоговый результат
			colorData.Clear();
			// The new entries are collected separately and then swapped into the same list object.
			colorData.AddRange(newColorData);
		}

		private string GetColorName(Color color)
		{
			// Falls back from the color name, to the display name, to a generated label. Example:
			// index 1 with RGB 255, 0, 0 gives the localized word followed by "1 (255 0 0)".
			if (color.HasColorName) // По умолчанию, цвет ByLayer/ByBlock-е не имеют названия, возможно, это нормально
				return color.ColorName;

			// Если для цвета указано отображаемое название, вывести это значение
			if (!string.IsNullOrWhiteSpace(color.ColorNameForDisplay))
			{
				return color.ColorNameForDisplay;
			}

			// Если название так же отсутствует, то вывести информацию о цвете
			var text = Language.GetCommonItem("color"); // Цвет
			var index = color.ColorIndex;
			var rgb = $"({color.Red} {color.Green} {color.Blue})";
			return $"{text} {index} {rgb}";
		}

		private void SetLayerData()
		{
			// Заполняем имеющийся список слоёв, избегая дублирования
			var layerData = LayerData;
			var temporaryLayerData = FilterStorage.LayerData;

			// Layers start unchecked unless FilterStorage holds a layer with the same name, whose
			// state is copied from the first match.
			layerData.Clear();
			var layers = EntityHelper.GetAllLayerNames();
			foreach (var layerName in layers)
			{
				var newLayerData = new LayerData(layerName, false);

				var oldLayerData = temporaryLayerData.FirstOrDefault(l => l.Name == layerName);
				if (oldLayerData != null)
				{
					newLayerData.IsChecked = oldLayerData.IsChecked;
				}

				layerData.Add(newLayerData);
			}
		}

		private void SetLayoutData()
		{
			var layoutData = LayoutData;
			var temporaryLayoutData = FilterStorage.LayoutData;

			layoutData.Clear();
			var layouts = EntityHelper.GetAllLayouts();
			foreach (var layout in layouts)
			{
				// Unlike layers, layouts default to checked, so a layout missing from
				// FilterStorage is included.
				var newLayoutData = new LayoutData(layout.LayoutName, true);

				var oldLayoutData = temporaryLayoutData.FirstOrDefault(l => l.Name == layout.LayoutName);
				if (oldLayoutData != null)
				{
					newLayoutData.IsChecked = oldLayoutData.IsChecked;
				}

				layoutData.Add(newLayoutData);
			}
		}

		private void SetBlockData()
		{
			var collection = BlockData;
			var old = FilterStorage.BlockData;

			collection.Clear();
			var blocks = EntityHelper.GetAllBlocksWithAttributes();
			foreach (var block in blocks)
			{
				// The block is created unchecked before any attributes are added, so that initial
				// false is not pushed to them.
				var tempBlockData = new BlockData(block.Name, false);
				var attributes = EntityHelper.GetValidBlockAttributes(block);
				foreach (var attr in attributes)
				{
					var attributeData = new AttributeData(attr.Tag, false);
					tempBlockData.Attributes.Add(attributeData);
					// The parent link is set before the stored state is restored, so restoring
					// updates the block's state. Example: stored A checked and B unchecked leave
					// the block null.
					attributeData.ParentBlock = tempBlockData;

					// The stored block is looked up by name for each attribute; attributes with no
					// stored match stay unchecked.
					var parentBlockData = old.FirstOrDefault(b => b.Name == block.Name);
					if (parentBlockData != null)
					{
						var attrData = parentBlockData.Attributes.FirstOrDefault(l => l.Name == attributeData.Name);
						if (attrData != null)
						{
							attributeData.IsChecked = attrData.IsChecked;
						}
					}
				}
				collection.Add(tempBlockData);
			}
		}

		public UserConfiguration Clone()
		{
			// Method fields and the start value are assigned directly to skip their setters. The
			// StartValue setter would re-detect the method, and the NumberingMethod setter could
			// clear a forced method, losing the override. The remaining properties go through
			// setters, which notify only the new object.
			var clone = new UserConfiguration
			{
				// Базовые настройки
				_searchMethod = _searchMethod,
				_sortMethod = _sortMethod,
				_numberingMethod = _numberingMethod,
				_forcedNumberingMethod = _forcedNumberingMethod,
				_blockAttributePositionMethod = _blockAttributePositionMethod,
				_isReverseSorting = _isReverseSorting,
				_replacementMethod = _replacementMethod,
				TableNumerationMethod = TableNumerationMethod,
				_isLeadingZerosNeeded = _isLeadingZerosNeeded,
				_startValue = _startValue,
				_step = _step,

				// Прочее
				ConfigurationName = ConfigurationName,

				// Объекты нумерации. Специальный режим отдельно обрабатывается
				IsDBTextAlloved = IsDBTextAlloved,
				IsMTextAlloved = IsMTextAlloved,
				IsBlockAttributeAlloved = IsBlockAttributeAlloved,
				IsDimensionAlloved = IsDimensionAlloved,
				IsMLeaderAlloved = IsMLeaderAlloved,

				// Фильтры режимов
				LayerFilterNeeded = LayerFilterNeeded,
				ColorFilterNeeded = ColorFilterNeeded,
				LayoutFilterNeeded = LayoutFilterNeeded,
				BlockAttributeFilterNeeded = BlockAttributeFilterNeeded,
				IsMinMaxNeeded = IsMinMaxNeeded,
				IsTailingZeroSupressionNeeded = IsTailingZeroSupressionNeeded,
				LeadingZerosRank = LeadingZerosRank,
				FilterDistance = FilterDistance,
				MinValue = MinValue,
				MaxValue = MaxValue,

				// Дополнительные настройки
				Prefix = Prefix,
				Suffix = Suffix,
				AlphabetString = AlphabetString,

				// Фильтры
				ColorData = ColorData.Select(cd => cd.Clone()).ToList(),
				LayerData = LayerData.Select(ld => ld.Clone()).ToList(),
				LayoutData = LayoutData.Select(ld => ld.Clone()).ToList(),
				BlockData = BlockData.Select(ld => ld.Clone()).ToList()
			};
			
			// The filter lists were copied item by item, so changing checked states in the clone
			// leaves this configuration's lists untouched.
			return clone;
		}
	}
}
