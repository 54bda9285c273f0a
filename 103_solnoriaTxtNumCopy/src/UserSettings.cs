using System;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using ModPlusAPI.Services;
using solnoriaTxtNumCopy.Enum;

namespace solnoriaTxtNumCopy
{
    /// <summary>
    /// Пользовательский конфиг плагина
    /// </summary>
    // ReSharper disable once InconsistentNaming
    public class UserSettings : ObservableObject
    {
        #region Static members

        /// <summary>
        /// Built once on first read of Settings and then reused, so every window and command shares
        /// one instance; later edits are only persisted when Save is called.
        /// </summary>
        private static UserSettings _settings;

        /// <summary>
        /// The instance of settings
        /// </summary>
        public static UserSettings Settings =>
            _settings ??= new UserSettingsService(ModPlusConnector.Instance.Name).Get<UserSettings>();

        #endregion

        #region Private

        private bool _curvePasteAmountMode;
        private bool _curvePasteVertexOnlyMode;
        private bool _curveDivisionPasteMode;
        private bool _leadingZeroesNeeded;
        private bool _curvePasteMode;
        private bool _saveOriginalText;
        private bool _tailingZeroSupressionNeeded;
        private string _prefix = string.Empty;
        private string _suffix = string.Empty;
        private double _increment = 1;
        private LeadingZeros _leadingZeros = LeadingZeros.Tens;

        #endregion

        /// <summary>
        /// Сохранять весь текст, удалять префикс и суффикс
        /// </summary>
        public bool SaveOriginalText
        {
            get => _saveOriginalText;
            set
            {
                // The equality guard keeps an unchanged value from raising PropertyChanged, which
                // the view model answers by rebuilding the whole preview.
                if (value == _saveOriginalText) return;
                _saveOriginalText = value;
                OnPropertyChanged(nameof(SaveOriginalText));
            }
        }
        /// <summary>
        /// Добавление ведущих нулей для всех номеров
        /// </summary>
        public bool LeadingZeroesNeeded
        {
            get => _leadingZeroesNeeded;
            set
            {
                if (value == _leadingZeroesNeeded) return;
                _leadingZeroesNeeded = value;
                OnPropertyChanged(nameof(LeadingZeroesNeeded));
            }
        }
        /// <summary>
        /// Подавление хвостовых нулей
        /// </summary>
        public bool TailingZeroSupressionNeeded
        {
            get => _tailingZeroSupressionNeeded;
            set
            {
                if (value == _tailingZeroSupressionNeeded) return;
                _tailingZeroSupressionNeeded = value;
                OnPropertyChanged(nameof(TailingZeroSupressionNeeded));
            }
        }
        /// <summary>
        /// Режим вставки по кривой
        /// </summary>
        public bool CurvePasteMode
        {
            get => _curvePasteMode;
            set
            {
                // Unlike the other flags, this setter has no equality guard, so assigning the same
                // value still raises PropertyChanged.
                _curvePasteMode = value;
                OnPropertyChanged(nameof(CurvePasteMode));
            }
        }

        /// <summary>
        /// Совпадения по вершинам
        /// </summary>
        public bool CurveDirectPasteMode { get; set; } = false;

        /// <summary>
        /// Режим вставки по равномерному делению
        /// </summary>
        public bool CurveDivisionPasteMode
        {
            get => _curveDivisionPasteMode;
            set
            {
                // Only IsEnabledCurvePasteDistance is raised here, so a binding to
                // CurveDivisionPasteMode itself is not told of the change.
                _curveDivisionPasteMode = value;
                OnPropertyChanged(nameof(IsEnabledCurvePasteDistance));
            }
        }

        /// <summary>
        /// Режим вставки по количеству элементов
        /// </summary>
        public bool CurvePasteAmountMode
        {
            get => _curvePasteAmountMode;
            set
            {
                // Each of the three curve modes feeds IsEnabledCurvePasteDistance, so the setter
                // must raise that name as well as its own.
                _curvePasteAmountMode = value;
                OnPropertyChanged(nameof(CurvePasteAmountMode));
                OnPropertyChanged(nameof(IsEnabledCurvePasteDistance));
            }
        }

        /// <summary>
        /// Режим вставки по вершинам
        /// </summary>
        public bool CurvePasteVertexOnlyMode
        {
            get => _curvePasteVertexOnlyMode;
            set
            {
                _curvePasteVertexOnlyMode = value;
                OnPropertyChanged(nameof(CurvePasteVertexOnlyMode));
                OnPropertyChanged(nameof(IsEnabledCurvePasteDistance));
            }
        }

        /// <summary>
        /// Вариант ориентации при вставке по кривой
        /// </summary>
        public CurvePastingRotationMode CurvePasteRotationMode { get; set; } = CurvePastingRotationMode.NoRotation;

        /// <summary>
        /// Расстояние при вставке по кривой
        /// </summary>
        public double CurvePasteDistance { get; set; } = 1;

        /// <summary>
        /// Смещение по Х при вставке по кривой
        /// </summary>
        public double CurvePasteOffsetX { get; set; } = 0;

        /// <summary>
        /// Смещение по Y при вставке по кривой
        /// </summary>
        public double CurvePasteOffsetY { get; set; } = 0;

        /// <summary>
        /// Количество элементов при вставке по кривой
        /// </summary>
        public int CurvePasteAmount { get; set; } = 1;

        /// <summary>
        /// Количество ведущих нулей
        /// </summary>
        public LeadingZeros LeadingZeros
        {
            get => _leadingZeros;
            set
            {
                if (value == _leadingZeros) return;
                _leadingZeros = value;
                OnPropertyChanged(nameof(LeadingZeros));
            }
        }

        /// <summary>
        /// Шаг приращения номеров
        /// </summary>
        public double Increment
        {
            get => _increment;
            set
            {
                // Equals is used on the double so that NaN compares equal to NaN; with == a NaN
                // value would raise PropertyChanged on every set.
                if (value.Equals(_increment)) return;
                _increment = value;
                OnPropertyChanged(nameof(Increment));
            }
        }

        /// <summary>
        /// Префикс
        /// </summary>
        public string Prefix
        {
            get => _prefix;
            set
            {
                // Ordinal string equality: a change of case counts as a new value and updates the
                // preview.
                if (value == _prefix) return;
                _prefix = value;
                OnPropertyChanged(nameof(Prefix));
            }
        }

        /// <summary>
        /// Суффикс
        /// </summary>
        public string Suffix
        {
            get => _suffix;
            set
            {
                if (value == _suffix) return;
                _suffix = value;
                OnPropertyChanged(nameof(Suffix));
            }
        }

        /// <summary>
        /// Активность ввода значения расстояния для кривой
        /// </summary>
        public bool IsEnabledCurvePasteDistance => !(CurvePasteAmountMode && CurveDivisionPasteMode) && !CurvePasteVertexOnlyMode;

        /// <summary>
        /// Сохранить настройки
        /// </summary>
        public void Save()
        {
            // Writes the current instance under the plugin's name; the static getter reads
            // settings back from the same key.
            new UserSettingsService(ModPlusConnector.Instance.Name).Set(this);
        }
    }
}
