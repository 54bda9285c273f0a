namespace ModPlusAPI.FunctionDataHelpers.mpESKD
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Эл. данные в DWG, которые передаются из данных функции в эл. данные AutoCAD объекта
    /// </summary>
    [Serializable]
    public class DataHolder
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataHolder"/> class.
        /// </summary>
        /// <param name="data">Словарь данных</param>
        public DataHolder(Dictionary<string, object> data)
        {
            // The dictionary is kept as given, not copied. Its values must be serializable for
            // this holder to serialize.
            Data = data;
        }

        /// <summary>
        /// Словарь данных
        /// </summary>
        public Dictionary<string, object> Data { get; }
    }
}
