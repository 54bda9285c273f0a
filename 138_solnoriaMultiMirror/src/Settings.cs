/*
 * Holds the dialog's options as properties that read and write the user configuration store, each
 * with a default. Changing BasePoint or Orientation raises change notifications for six derived
 * flags, and the window uses those flags to show which preview line is active. For any combination
 * of values, exactly one of the six flags is true.
 */
using ModPlusAPI;
using ModPlusAPI.Mvvm;

namespace solnoriaMultiMirror
{
    public class Settings:ObservableObject
    {
        /// <summary>
        /// Every property getter reads through this object, so values persist between command runs
        /// instead of living in fields.
        /// </summary>
        private readonly UserConfigFileUtils _userConfigFileUtils;
        public Settings()
        {
            _userConfigFileUtils = new UserConfigFileUtils(new ModPlusConnector());
        }

        public BasePoint BasePoint
        {
            // The default is Center when nothing has been stored yet.
            get => _userConfigFileUtils.GetValue(BasePoint.Center, nameof(BasePoint));
            set
            {
                _userConfigFileUtils.SetValue(value, nameof(BasePoint));
                OnPropertyChanged(nameof(BasePoint));
                // The derived flags depend on BasePoint, so they are re-announced whenever it
                // changes.
                OnPropertyChanged(nameof(IsVisibleBottomHorizontalLine));
                OnPropertyChanged(nameof(IsVisibleLeftVerticalLine));
                OnPropertyChanged(nameof(IsVisibleMiddleHorizontalLine));
                OnPropertyChanged(nameof(IsVisibleMiddleVerticalLine));
                OnPropertyChanged(nameof(IsVisibleRightVerticalLine));
                OnPropertyChanged(nameof(IsVisibleTopHorizontalLine));
            }
        }

        public bool Copy
        {
            get => _userConfigFileUtils.GetValue(false, nameof(Copy));
            // Copy raises no change notification.
            set => _userConfigFileUtils.SetValue(value, nameof(Copy));
        }

        public MirrorOrientation Orientation
        {
            get => _userConfigFileUtils.GetValue(MirrorOrientation.Vertical, nameof(Orientation));
            set
            {
                // This setter raises notifications for the six derived flags only.
                _userConfigFileUtils.SetValue(value, nameof(Orientation));
                OnPropertyChanged(nameof(IsVisibleBottomHorizontalLine));
                OnPropertyChanged(nameof(IsVisibleLeftVerticalLine));
                OnPropertyChanged(nameof(IsVisibleMiddleHorizontalLine));
                OnPropertyChanged(nameof(IsVisibleMiddleVerticalLine));
                OnPropertyChanged(nameof(IsVisibleRightVerticalLine));
                OnPropertyChanged(nameof(IsVisibleTopHorizontalLine));
            }
        }

        /// <summary>
        /// These flags match on the enum member's name. TopLeft, TopRight and TopMiddle contain
        /// "Top", and the three Bottom members contain "Bottom". The remaining four members form
        /// the middle set, so in Horizontal mode exactly one of the three horizontal flags holds.
        /// </summary>
        public bool IsVisibleTopHorizontalLine => 
            Orientation == MirrorOrientation.Horizontal && BasePoint.ToString().Contains("Top");
        public bool IsVisibleBottomHorizontalLine => 
            Orientation == MirrorOrientation.Horizontal && BasePoint.ToString().Contains("Bottom");
        public bool IsVisibleMiddleHorizontalLine => 
            Orientation == MirrorOrientation.Horizontal 
                                        && (BasePoint == BasePoint.Center
                                    || BasePoint == BasePoint.LeftMiddle 
                                    || BasePoint == BasePoint.RightMiddle 
                                    || BasePoint == BasePoint.CenterOrBlockInsertion);
        /// <summary>
        /// In Vertical mode, BottomLeft, TopLeft and LeftMiddle select left, and the three Right
        /// members select right. Center, TopMiddle, BottomMiddle and CenterOrBlockInsertion select
        /// middle. For example, Vertical with TopLeft sets only IsVisibleLeftVerticalLine.
        /// </summary>
        public bool IsVisibleLeftVerticalLine => 
            Orientation == MirrorOrientation.Vertical && BasePoint.ToString().Contains("Left");
        public bool IsVisibleRightVerticalLine => 
            Orientation == MirrorOrientation.Vertical && BasePoint.ToString().Contains("Right");
        public bool IsVisibleMiddleVerticalLine => Orientation == MirrorOrientation.Vertical 
                                                   && (BasePoint == BasePoint.Center
                                                || BasePoint == BasePoint.TopMiddle
                                                || BasePoint == BasePoint.BottomMiddle 
                                                || BasePoint == BasePoint.CenterOrBlockInsertion);
    }
}
