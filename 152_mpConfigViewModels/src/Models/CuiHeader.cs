namespace mpConfig.Models
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ModPlusAPI.Mvvm;
    using ViewModels;

    /// <summary>
    /// Меню ModPlus (вкладка ленты) продукта: группы с кнопками. Любое изменение меню сохраняется, пока
    /// включено <see cref="SaveOnInteraction"/>
    /// </summary>
    public class CuiHeader : ObservableObject
    {
        private readonly MainViewModel _mainViewModel;

        /// <summary>
        /// Меню главной модели представления
        /// </summary>
        /// <param name="name">Имя меню</param>
        /// <param name="mainViewModel">Главная модель представления</param>
        public CuiHeader(string name, MainViewModel mainViewModel)
        {
            Name = name;
            _mainViewModel = mainViewModel;
            Groups.CollectionChanged += (_, _) => SaveOnChange();
        }

        /// <summary>Удален элемент меню (группа)</summary>
        public event EventHandler OnSubItemRemoved;

        /// <summary>Имя меню</summary>
        public string Name { get; }

        /// <summary>Группы</summary>
        public ObservableCollection<CuiGroup> Groups { get; } = new ObservableCollection<CuiGroup>();

        /// <summary>Сохранять ли меню при каждом изменении</summary>
        public bool SaveOnInteraction { get; set; } = true;

        /// <summary>Добавить группу в конец</summary>
        public void AddGroup(CuiGroup group) => Groups.Add(group);

        /// <summary>Убрать группу</summary>
        public void DeleteGroup(CuiGroup group) => Groups.Remove(group);

        /// <summary>Переместить группу</summary>
        public void Move(int oldIndex, int newIndex) => Groups.Move(oldIndex, newIndex);

        /// <summary>Убрать все группы, не сохраняя пустое меню</summary>
        public void ClearWithoutSaving()
        {
            var saveOnInteraction = SaveOnInteraction;
            SaveOnInteraction = false;
            Groups.Clear();
            SaveOnInteraction = saveOnInteraction;
        }

        /// <summary>
        /// Можно ли сохранить меню: у каждой группы есть имя, и имена групп различны (по имени группа
        /// хранится)
        /// </summary>
        public bool IsValidForSave() =>
            Groups.All(g => !string.IsNullOrWhiteSpace(g.GroupName)) &&
            Groups.Select(g => g.GroupName).Distinct().Count() == Groups.Count;

        /// <summary>Группа удалена пользователем</summary>
        internal void RemoveGroup(CuiGroup group)
        {
            DeleteGroup(group);
            OnSubItemRemoved?.Invoke(this, EventArgs.Empty);
        }

        internal void SaveOnChange()
        {
            if (SaveOnInteraction)
                _mainViewModel.SaveCuiToRegistry();
        }
    }
}
