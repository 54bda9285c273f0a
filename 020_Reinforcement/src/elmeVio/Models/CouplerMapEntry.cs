using System;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Models;
// ReSharper disable MergeIntoLogicalPattern
// ReSharper disable MergeConditionalExpression

namespace elmeVio.Models
{
    /// <summary>
    /// Элемент, описывающий подходящую механическую муфту
    /// </summary>
    public class CouplerMapEntry : ObservableObject
    {
        private string _firstRebarBarType;
        private string _secondRebarBarType;
        private string _couplerType;

        /// <summary>
        /// Тип одного арматурного стержня (coupler can be connected with this)
        /// <para>Может быть диаметром арматуры</para>
        /// </summary>
        public string FirstRebarBarType
        {
            get => _firstRebarBarType;
            set
            {
                // Equal values raise no change notification, so bindings are not refreshed for
                // nothing.
                if (_firstRebarBarType == value)
                    return;
                _firstRebarBarType = value;
                OnPropertyChanged("FirstRebarBarType");
            }
        }

        /// <summary>
        /// Тип второго арматурного стержня (coupler can be connected with this)
        /// <para>Может быть диаметром арматуры</para>
        /// </summary>
        public string SecondRebarBarType
        {
            get => _secondRebarBarType;
            set
            {
                if (_secondRebarBarType == value)
                    return;
                _secondRebarBarType = value;
                OnPropertyChanged("SecondRebarBarType");
            }
        }

        /// <summary>
        /// Тип механической муфты
        /// </summary>
        public string CouplerType
        {
            get => _couplerType;
            set
            {
                if (_couplerType == value)
                    return;
                _couplerType = value;
                OnPropertyChanged("CouplerType");
            }
        }

        /// <summary>
        /// Возвращает - True, если элемент пуст и ничего не описывает
        /// </summary>
        /// <returns></returns>
        public bool IsEmpty() =>
            string.IsNullOrEmpty(FirstRebarBarType) && string.IsNullOrEmpty(SecondRebarBarType) &&
            string.IsNullOrEmpty(CouplerType);

        /// <summary>
        /// Проверить - может ли тип муфты быть применён к данным типам арматуры
        /// </summary>
        /// <param name="firstTypeWrapper">Первый тип стержня</param>
        /// <param name="secondTypeWrapper">Второй тип стержня</param>
        public bool IsMatch(RebarBarTypeWrapper firstTypeWrapper, RebarBarTypeWrapper secondTypeWrapper)
        {
            // The order of the two types does not matter: the pair matches if either type fits
            // either side of the entry.
            if (MatchOrContains(firstTypeWrapper, FirstRebarBarType) &&
                MatchOrContains(secondTypeWrapper, SecondRebarBarType))
            {
                return true;
            }
            else if (MatchOrContains(firstTypeWrapper, SecondRebarBarType) &&
                     MatchOrContains(secondTypeWrapper, FirstRebarBarType))
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// A name matches when it is equal to the stored name or contains it, or when the stored
        /// name reads as a number within 0.01 mm of the nominal diameter. For example, "12" matches
        /// a bar with a 12 mm diameter.
        /// </summary>
        private bool MatchOrContains(RebarBarTypeWrapper rebarTypeWrapper, string thisRebarTypeName)
        {
            // An empty or missing stored name is contained in every string, so an empty side of
            // the entry matches any bar type.
            if (rebarTypeWrapper.RebarBarTypeName == thisRebarTypeName)
                return true;
            else if (rebarTypeWrapper.RebarBarTypeName.Contains(thisRebarTypeName ?? string.Empty))
                return true;
            else if (ModPlusAPI.IO.String.TryToDouble(thisRebarTypeName, out var doubleVal) &&
                     Math.Abs(rebarTypeWrapper.NominalDiameterMm - doubleVal) < 0.01)
                return true;
            else
                return false;
        }
    }
}
