namespace renreRa.Services
{
    using System;

    /// <summary>
    /// Ход построения отделки: общее число шагов, текущие условие и этап. Отмена прерывает построение на
    /// следующем шаге исключением <see cref="OperationCanceledException"/>
    /// </summary>
    public class BuildProgressService : IDisposable
    {
        /// <summary>Всего шагов построения</summary>
        public int TotalSteps { get; private set; }

        /// <summary>Выполнено шагов</summary>
        public int CurrentStep { get; private set; }

        /// <summary>Всего условий</summary>
        public int ConditionsCount { get; private set; }

        /// <summary>Номер текущего условия</summary>
        public int CurrentCondition { get; private set; }

        /// <summary>Имя текущего этапа</summary>
        public string StageName { get; private set; } = string.Empty;

        /// <summary>Шагов в текущем этапе</summary>
        public int StageSteps { get; private set; }

        /// <summary>Выполнено шагов текущего этапа</summary>
        public int CurrentStageStep { get; private set; }

        /// <summary>Построение отменено</summary>
        public bool IsCancelled { get; private set; }

        /// <summary>Построение идёт</summary>
        public bool IsRunning { get; private set; }

        /// <summary>Ход построения изменился</summary>
        public event EventHandler Changed;

        /// <summary>Начать построение</summary>
        /// <param name="totalSteps">Всего шагов</param>
        /// <param name="conditionsCount">Всего условий</param>
        public void Start(int totalSteps, int conditionsCount)
        {
            TotalSteps = totalSteps;
            ConditionsCount = conditionsCount;
            CurrentStep = 0;
            CurrentCondition = 0;
            IsCancelled = false;
            IsRunning = true;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Начать условие</summary>
        /// <param name="conditionNumber">Номер условия</param>
        public void BeginCondition(int conditionNumber)
        {
            CurrentCondition = conditionNumber;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Начать этап</summary>
        /// <param name="stageName">Имя этапа</param>
        /// <param name="stageSteps">Шагов в этапе</param>
        public void BeginStage(string stageName, int stageSteps)
        {
            StageName = stageName;
            StageSteps = stageSteps;
            CurrentStageStep = 0;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Следующий шаг; после отмены - исключение <see cref="OperationCanceledException"/></summary>
        public void Step()
        {
            if (IsCancelled)
                throw new OperationCanceledException();
            CurrentStep++;
            CurrentStageStep++;
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Отменить построение</summary>
        public void Cancel() => IsCancelled = true;

        /// <inheritdoc />
        public void Dispose()
        {
            IsRunning = false;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }
}
