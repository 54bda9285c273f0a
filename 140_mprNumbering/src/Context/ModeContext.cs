using System.ComponentModel;
using System.Windows.Input;
using Autodesk.Revit.DB.Events;
using ModPlusAPI;
using ModPlusAPI.Mvvm;
using mprNumbering.Enums;
using mprNumbering.Models;
using mprNumbering.Services;

namespace mprNumbering.Context
{
    using View = Autodesk.Revit.DB.View;

    /// <summary>
    /// Контекст режима нумерации (в виде или в спецификации): текущая конфигурация, проверка возможности
    /// нумерации, команды нумерации и очистки
    /// </summary>
    public abstract class ModeContext : ObservableObject
    {
        private string _whyCantNumerate = string.Empty;
        private NumberingConfiguration _configuration;

        /// <summary>
        /// Initializes a new instance of the <see cref="ModeContext"/> class.
        /// </summary>
        /// <param name="host"><see cref="NumberingContext"/> host</param>
        protected ModeContext(NumberingContext host)
        {
            Host = host;
        }

        /// <summary>
        /// Главный контекст
        /// </summary>
        public NumberingContext Host { get; }

        /// <summary>
        /// Режим нумерации
        /// </summary>
        public abstract NumberingMode Mode { get; }

        /// <summary>
        /// Текущая конфигурация режима
        /// </summary>
        public NumberingConfiguration Configuration
        {
            get => _configuration;
            private set
            {
                _configuration = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Нумерация возможна (иначе причина - в <see cref="WhyCantNumerate"/>)
        /// </summary>
        public abstract bool CanNumerate { get; }

        /// <summary>
        /// Причина, по которой нумерация невозможна
        /// </summary>
        public string WhyCantNumerate
        {
            get => _whyCantNumerate;
            protected set
            {
                if (_whyCantNumerate == value)
                    return;
                _whyCantNumerate = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Значение, с которого можно продолжить нумерацию (после предыдущей нумерации в этом режиме) или null
        /// </summary>
        public ContinuationValue ContinuationValue => Host.GetContinuationValue(Mode);

        /// <summary>
        /// Продолжить нумерацию: начальное значение и алфавит конфигурации - из значения продолжения
        /// </summary>
        public ICommand ContinueCommand => new RelayCommand(() =>
        {
            var continuationValue = ContinuationValue;
            if (Configuration == null || continuationValue == null)
                return;
            Configuration.NumberKind = NumberKind.Simple;
            Configuration.StartValue = continuationValue.Value;
            if (continuationValue.IsAlphabetNumeration)
                Configuration.CurrentAlphabet = continuationValue.Alphabet;
        });

        /// <summary>
        /// Пронумеровать
        /// </summary>
        public abstract ICommand NumerateCommand { get; }

        /// <summary>
        /// Очистить значения параметра нумерации
        /// </summary>
        public abstract ICommand ClearCommand { get; }

        /// <summary>
        /// Сообщить об изменении возможности нумерации
        /// </summary>
        public void RaiseCanNumerate()
        {
            OnPropertyChanged(nameof(CanNumerate));
            OnPropertyChanged(nameof(WhyCantNumerate));
        }

        /// <summary>
        /// Сделать конфигурацию текущей для режима
        /// </summary>
        internal void AttachConfiguration(NumberingConfiguration configuration)
        {
            Configuration = configuration;
            if (configuration != null)
                OnConfigurationAttached(configuration);
            RaiseCanNumerate();
        }

        /// <summary>
        /// Обновить данные режима для вида (активного вида Revit)
        /// </summary>
        internal abstract void Refresh(View view);

        /// <summary>
        /// Свойство текущей конфигурации изменилось
        /// </summary>
        internal virtual void OnConfigurationPropertyChanged(PropertyChangedEventArgs e)
        {
            RaiseCanNumerate();
        }

        /// <summary>
        /// Документ Revit изменился
        /// </summary>
        internal virtual void OnDocumentChanged(DocumentChangedEventArgs e)
        {
        }

        /// <summary>
        /// Конфигурация стала текущей
        /// </summary>
        protected abstract void OnConfigurationAttached(NumberingConfiguration configuration);

        /// <summary>
        /// Общие проверки конфигурации: параметр нумерации, начальное значение или маска, параметр группировки
        /// </summary>
        /// <param name="configuration">Конфигурация</param>
        /// <param name="checkGroupByParameter">Проверять группировку по значению параметра</param>
        protected bool BaseCanNumerate(NumberingConfiguration configuration, bool checkGroupByParameter)
        {
            if (configuration == null)
            {
                WhyCantNumerate = Language.GetItem("r1");
                return false;
            }

            if (configuration.Parameter == null)
            {
                WhyCantNumerate = Language.GetItem("r2");
                return false;
            }

            if (configuration.IsCompositeNumber)
            {
                if (!CompositeNumberGenerator.TryCreate(
                        configuration.Mask,
                        configuration.MaskParts,
                        AlphabetUtils.GetAlphabet(configuration.CurrentAlphabet, Host.UserAlphabet),
                        out _,
                        out var error))
                {
                    WhyCantNumerate = error;
                    return false;
                }
            }
            else if (configuration.IsAlphabetNumeration()
                         ? !AlphabetUtils.IsValidValue(configuration.StartValue, configuration.CurrentAlphabet, Host.UserAlphabet)
                         : !double.TryParse(configuration.StartValue?.Replace(',', '.'), System.Globalization.NumberStyles.Number,
                             System.Globalization.CultureInfo.InvariantCulture, out _))
            {
                WhyCantNumerate = Language.GetItem("r3");
                return false;
            }

            if (configuration.Parameter.IsNumeric && (configuration.IsCompositeNumber || configuration.IsAlphabetNumeration()))
            {
                WhyCantNumerate = Language.GetItem("r4");
                return false;
            }

            if (checkGroupByParameter && configuration.GroupByParameter && !configuration.IsGroupingByScheduleGroups &&
                configuration.ParameterForGrouping == null)
            {
                WhyCantNumerate = Language.GetItem("r5");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Запомнить значение продолжения нумерации режима
        /// </summary>
        /// <param name="nextValue">Значение, следующее за последним номером</param>
        protected void SaveContinuationValue(string nextValue)
        {
            var configuration = Configuration;
            if (configuration == null || configuration.IsCompositeNumber || string.IsNullOrEmpty(nextValue))
                return;
            Host.SetContinuationValue(
                Mode,
                new ContinuationValue(nextValue, configuration.IsAlphabetNumeration(), configuration.CurrentAlphabet));
            OnPropertyChanged(nameof(ContinuationValue));
        }
    }
}
