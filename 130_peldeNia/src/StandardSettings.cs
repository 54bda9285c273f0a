namespace peldeNia
{
    using ModPlusAPI;

    /// <summary>
    /// Настройки работы со стандартами, хранятся в файле настроек пользователя
    /// </summary>
    public class StandardSettings
    {
        /// <summary>
        /// Создавать группу для каждого списка слоев
        /// </summary>
        public bool MakeLayersGroup { get; set; }

        /// <summary>
        /// Добавлять стандарты при создании чертежа
        /// </summary>
        public bool AddOnCreateDwg { get; set; }

        /// <summary>
        /// Добавлять стандарты при открытии чертежа
        /// </summary>
        public bool AddOnOpenDwg { get; set; }

        /// <summary>
        /// Выводить сведения в командную строку
        /// </summary>
        public bool ShowInfo { get; set; } = true;

        /// <summary>
        /// Копировать стандарты из файла при создании чертежа
        /// </summary>
        public bool CopyOnCreateDwg { get; set; }

        /// <summary>
        /// Копировать стандарты из файла при открытии чертежа
        /// </summary>
        public bool CopyOnOpenDwg { get; set; }

        /// <summary>
        /// Обновлять существующие в чертеже слои и стили
        /// </summary>
        public bool UpdateExisting { get; set; }

        /// <summary>
        /// Текстовый стиль, делаемый текущим; локализованное "нет" оставляет текущий
        /// </summary>
        public string DefaultTxtStyle { get; set; }

        /// <summary>
        /// Размерный стиль, делаемый текущим; локализованное "нет" оставляет текущий
        /// </summary>
        public string DefaultDimStyle { get; set; }

        /// <summary>
        /// Стиль мультивыносок, делаемый текущим; локализованное "нет" оставляет текущий
        /// </summary>
        public string DefaultMLeaderStyle { get; set; }

        /// <summary>
        /// Копировать слои из файла
        /// </summary>
        public bool LayersCopyFrom { get; set; }

        /// <summary>
        /// Копировать текстовые стили из файла
        /// </summary>
        public bool TextStylesCopyFrom { get; set; }

        /// <summary>
        /// Копировать размерные стили из файла
        /// </summary>
        public bool DimStylesCopyFrom { get; set; }

        /// <summary>
        /// Копировать стили мультивыносок из файла
        /// </summary>
        public bool MleadersCopyFrom { get; set; }

        /// <summary>
        /// Прочитать настройки из файла настроек пользователя; не сохраненные остаются как есть
        /// </summary>
        public void GetFromSettingsFile()
        {
            MakeLayersGroup = GetBool(nameof(MakeLayersGroup), MakeLayersGroup);
            AddOnCreateDwg = GetBool(nameof(AddOnCreateDwg), AddOnCreateDwg);
            AddOnOpenDwg = GetBool(nameof(AddOnOpenDwg), AddOnOpenDwg);
            ShowInfo = GetBool(nameof(ShowInfo), ShowInfo);
            CopyOnCreateDwg = GetBool(nameof(CopyOnCreateDwg), CopyOnCreateDwg);
            CopyOnOpenDwg = GetBool(nameof(CopyOnOpenDwg), CopyOnOpenDwg);
            UpdateExisting = GetBool(nameof(UpdateExisting), UpdateExisting);
            LayersCopyFrom = GetBool(nameof(LayersCopyFrom), LayersCopyFrom);
            TextStylesCopyFrom = GetBool(nameof(TextStylesCopyFrom), TextStylesCopyFrom);
            DimStylesCopyFrom = GetBool(nameof(DimStylesCopyFrom), DimStylesCopyFrom);
            MleadersCopyFrom = GetBool(nameof(MleadersCopyFrom), MleadersCopyFrom);
            DefaultTxtStyle = GetStyleName(nameof(DefaultTxtStyle));
            DefaultDimStyle = GetStyleName(nameof(DefaultDimStyle));
            DefaultMLeaderStyle = GetStyleName(nameof(DefaultMLeaderStyle));
        }

        /// <summary>
        /// Записать настройки в файл настроек пользователя
        /// </summary>
        public void SaveToSettingsFile()
        {
            SetValue(nameof(MakeLayersGroup), MakeLayersGroup.ToString());
            SetValue(nameof(AddOnCreateDwg), AddOnCreateDwg.ToString());
            SetValue(nameof(AddOnOpenDwg), AddOnOpenDwg.ToString());
            SetValue(nameof(ShowInfo), ShowInfo.ToString());
            SetValue(nameof(CopyOnCreateDwg), CopyOnCreateDwg.ToString());
            SetValue(nameof(CopyOnOpenDwg), CopyOnOpenDwg.ToString());
            SetValue(nameof(UpdateExisting), UpdateExisting.ToString());
            SetValue(nameof(LayersCopyFrom), LayersCopyFrom.ToString());
            SetValue(nameof(TextStylesCopyFrom), TextStylesCopyFrom.ToString());
            SetValue(nameof(DimStylesCopyFrom), DimStylesCopyFrom.ToString());
            SetValue(nameof(MleadersCopyFrom), MleadersCopyFrom.ToString());
            SetValue(nameof(DefaultTxtStyle), DefaultTxtStyle);
            SetValue(nameof(DefaultDimStyle), DefaultDimStyle);
            SetValue(nameof(DefaultMLeaderStyle), DefaultMLeaderStyle);
            UserConfigFile.SaveConfigFile();
        }

        private static bool GetBool(string key, bool defaultValue)
        {
            return bool.TryParse(UserConfigFile.GetValue(ModPlusConnector.Instance.Name, key), out var b) ? b : defaultValue;
        }

        private static string GetStyleName(string key)
        {
            var value = UserConfigFile.GetValue(ModPlusConnector.Instance.Name, key);
            return string.IsNullOrEmpty(value) ? Language.GetItem("no") : value;
        }

        private static void SetValue(string key, string value)
        {
            UserConfigFile.SetValue(ModPlusConnector.Instance.Name, key, value, false);
        }
    }
}
