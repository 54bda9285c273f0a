// Stand-in of ModPlusStyle: a colour theme of the windows (its name and whether it is dark).
namespace ModPlusStyle
{
    /// <summary>
    /// Тема оформления
    /// </summary>
    public class Theme
    {
        public Theme(string name, bool isDark)
        {
            Name = name;
            IsDark = isDark;
        }

        /// <summary>
        /// Имя темы
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Темная тема
        /// </summary>
        public bool IsDark { get; }

        /// <inheritdoc />
        public override string ToString() => Name;
    }
}
