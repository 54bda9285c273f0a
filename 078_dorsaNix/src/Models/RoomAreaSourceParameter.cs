namespace dorsaNix.Models
{
    /// <summary>
    /// Параметр помещения, значение которого может использоваться для вычисления площади помещения
    /// </summary>
    public class RoomAreaSourceParameter
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RoomAreaSourceParameter"/> class.
        /// </summary>
        /// <param name="identifier">Идентификатор (системное имя)</param>
        /// <param name="name">Имя параметра</param>
        /// <param name="isMissing">Флаг отсутствия общего парметра в документе</param>
        public RoomAreaSourceParameter(string identifier, string name, bool isMissing)
        {
            // All three values are fixed at construction; a change in the document needs a new
            // instance.
            Identifier = identifier;
            Name = name;
            IsMissing = isMissing;
        }

        /// <summary>
        /// Идентификатор (системное имя)
        /// </summary>
        public string Identifier { get; }

        /// <summary>
        /// Имя параметра
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Флаг отсутствия общего парметра в документе
        /// </summary>
        public bool IsMissing { get; }

        /// <summary>
        /// The display name is shown in lists and combo boxes, while Identifier stays the key to
        /// match on.
        /// </summary>
        public override string ToString() => Name;
    }
}
