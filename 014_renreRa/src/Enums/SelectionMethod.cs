namespace renreRa.Enums
{
    /// <summary>
    /// Способ выбора помещений для построения
    /// </summary>
    public enum SelectionMethod
    {
        /// <summary>Все помещения модели</summary>
        AllRooms,

        /// <summary>Помещения на текущем виде</summary>
        AllRoomFromView,

        /// <summary>Выбрать помещения</summary>
        PickRooms,

        /// <summary>Выбранные заранее помещения</summary>
        PreSelectionRooms,
    }
}
