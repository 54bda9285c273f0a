/*
 * Keeps the And/Or radio buttons in step with the view model's FilterType: when a FilterViewModel
 * becomes the data context, its value checks the matching button, and the Checked handlers write
 * And or Or back to it.
 */
namespace mprContextFilter.View
{
    using System.Windows;
    using Enums;
    using ViewModels;

    /// <summary>
    /// Фильтр: категории, параметры и значения, отмеченное, пресеты
    /// </summary>
    public partial class FilterControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FilterControl"/> class.
        /// </summary>
        public FilterControl()
        {
            InitializeComponent();
            DataContextChanged += (_, _) =>
            {
                // Any FilterType other than Or checks the And button.
                if (DataContext is FilterViewModel viewModel)
                    (viewModel.FilterType == FilterType.Or ? RbOr : RbAnd).IsChecked = true;
            };
        }

        private void FilterTypeAnd_OnChecked(object sender, RoutedEventArgs e) => SetFilterType(FilterType.And);

        private void FilterTypeOr_OnChecked(object sender, RoutedEventArgs e) => SetFilterType(FilterType.Or);

        /// <summary>
        /// Does nothing while the data context is not a FilterViewModel, for example before one is
        /// set.
        /// </summary>
        private void SetFilterType(FilterType filterType)
        {
            if (DataContext is FilterViewModel viewModel)
                viewModel.FilterType = filterType;
        }
    }
}
