namespace ModPlus.Interface.Windows
{
    using System.Windows;

    /// <summary>
    /// Окно условий фильтра по атрибутам; его логика - в <see cref="EqualityAttributesEditContext"/>
    /// </summary>
    public partial class EqualityAttributesEditWindow
    {
        /// <summary>
        /// Окно условий
        /// </summary>
        public EqualityAttributesEditWindow()
        {
            InitializeComponent();
        }

        private void Accept_OnClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
