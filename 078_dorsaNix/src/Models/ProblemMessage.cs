/*
 * Describes a problem as a read-only pair of text and type, and compares instances by value: two
 * messages are equal when both their text and their type match, and the hash code is built from
 * the same two values so equal messages hash alike in sets and dictionaries.
 */
namespace dorsaNix.Models
{
    using System;
    using dorsaNix.Enums;

    /// <summary>
    /// Сообщение о проблеме
    /// </summary>
    public class ProblemMessage : IEquatable<ProblemMessage>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProblemMessage"/> class.
        /// </summary>
        /// <param name="message">Сообщение</param>
        /// <param name="type">Тип</param>
        public ProblemMessage(string message, ProblemMessageType type)
        {
            Message = message;
            Type = type;
        }

        /// <summary>
        /// Текст сообщения
        /// </summary>
        public string Message { get; }

        /// <summary>
        /// Тип сообщения
        /// </summary>
        public ProblemMessageType Type { get; }

        public override string ToString()
        {
            return Message;
        }
        
        public bool Equals(ProblemMessage other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return Message == other.Message && Type == other.Type;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;

            if (ReferenceEquals(this, obj))
                return true;

            // Exact type comparison means an instance of a derived class is never equal to a plain
            // ProblemMessage here.
            if (obj.GetType() != GetType())
                return false;

            return Equals((ProblemMessage)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null message contributes 0, so the hash is then just the type's integer value;
                // unchecked lets the multiplication by 397 wrap on overflow instead of throwing.
                return ((Message != null ? Message.GetHashCode() : 0) * 397) ^ (int)Type;
            }
        }
    }
}
