/*
 * Holds the user's choices for a view still to be created: its type, name and scale options,
 * raising change notifications for binding. Scale starts at 1 and Name starts as null. Scale
 * controls are hidden for schedules and enabled only when ScaleByView is on.
 */
using fenlaLor.Enums;
using fenlaLor.Utils;
using ModPlusAPI.Mvvm;

namespace fenlaLor.Model.ExcelToView
{
    public class NewView : ObservableObject
    {
        private string _name;
        private bool _scaleByView;
        private int _scale;

        public NewView(AvailableViewType viewType)
        {
            _scale = 1;

            DisplayName = viewType.ToDisplayName();
            ViewType = viewType;
        }
        
        public string DisplayName { get; }
        public AvailableViewType ViewType { get; }

        public string Name
        {
            get => _name;
            set
            {
                // Assigning an unchanged name returns early without notifying.
                if (_name == value)
                    return;
                
                _name = value;
                
                OnPropertyChanged(nameof(Name));
            }
        }

        public bool IsEnabledScale => ViewType != AvailableViewType.Schedule && ScaleByView;
        public bool IsVisibleScaleSettings => ViewType != AvailableViewType.Schedule;

        public bool ScaleByView 
        { 
            get => _scaleByView;
            set
            {
                if (_scaleByView == value)
                    return;
                
                _scaleByView = value;
                
                OnPropertyChanged(nameof(ScaleByView));
                // IsEnabledScale is derived from ScaleByView, so both notifications are raised.
                OnPropertyChanged(nameof(IsEnabledScale));
            }
        }

        public int Scale 
        { 
            get => _scale;
            set
            {
                // An unchanged scale is ignored, so no notification is raised.
                if (_scale == value)
                    return;
                
                _scale = value;
                
                OnPropertyChanged(nameof(Scale));
            }
        }
    }
}
