using System;
using System.Linq;
using ModPlusAPI;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using Reinforcement.Common.Models.SaveDataObjects;

namespace Reinforcement.Common.Models.WorkRebarsPosition
{
    /// <summary>
    /// Space between rods
    /// </summary>
    public class SpaceBetweenRods : ObservableObject, ICloneable<SpaceBetweenRods>, IEquatable<SpaceBetweenRods>
    {
        private readonly double _diameter;
        private double _space;

        private SpaceBetweenRods()
        {
        }

        /// <summary>
        /// Initializes new instance of <see cref="SpaceBetweenRods"/>
        /// </summary>
        /// <param name="previousSpace"> </param>
        /// <param name="space"> </param>
        /// <param name="diameter"> </param>
        public SpaceBetweenRods(SpaceBetweenRods previousSpace, int space, double diameter)
        {
            _diameter = diameter;
            PreviousSpace = previousSpace;
            if (previousSpace != null)
                previousSpace.NextSpace = this;
            _space = space;
        }

        /// <summary>
        /// Space between rods
        /// </summary>
        public double Space
        {
            get => _space;
            set
            {
                if (Equals(value, _space))
                    return;

                // An out-of-range value is dropped and the binding is told to reread the old
                // value, so the field reverts.
                if (value < Minimum || value > Maximum)
                {
                    // Заново установим значение
                    OnPropertyChanged(nameof(SpaceBetweenCenters));
                }
                else
                {
                    var up = value > _space;
                    var deltaSpace = Math.Abs(value - _space);
                    // The last space in the chain balances against the previous one; any other
                    // space balances against the next, keeping the total length fixed.
                    if (PreviousSpace != null && NextSpace == null)
                    {
                        // Growing one space shrinks its neighbour by the same amount, e.g. 100→150
                        // takes 150→100; refused if the neighbour would drop below 25. Shrinking
                        // does not check the neighbour against 400.
                        if (up && PreviousSpace.Space - deltaSpace < PreviousSpace.Minimum)
                        {
                            // Заново установим значение
                            OnPropertyChanged(nameof(SpaceBetweenCenters));
                            return;
                        }

                        // Neighbours change through ChangeSpaceWithoutNext so they do not push the
                        // change further along the chain.
                        PreviousSpace.ChangeSpaceWithoutNext(up
                            ? PreviousSpace.Space - deltaSpace
                            : PreviousSpace.Space + deltaSpace);
                    }

                    if (NextSpace != null)
                    {
                        if (up && NextSpace.Space - deltaSpace < NextSpace.Minimum)
                        {
                            // Заново установим значение
                            OnPropertyChanged(nameof(SpaceBetweenCenters));
                            return;
                        }

                        NextSpace.ChangeSpaceWithoutNext(up
                            ? NextSpace.Space - deltaSpace
                            : NextSpace.Space + deltaSpace);
                    }

                    _space = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(SpaceBetweenCenters));
                }
            }
        }

        /// <summary>
        /// Gets or sets space between the centers of the rebars
        /// </summary>
        public double SpaceBetweenCenters
        {
            // Clear space plus one bar diameter gives the centre-to-centre distance, e.g. 50 + 20
            // = 70.
            get => Space + _diameter;
            set => Space = value - _diameter;
        }

        /// <summary>
        /// Min space value
        /// </summary>
        public int Minimum => 25;

        /// <summary>
        /// Max space value
        /// </summary>
        public int Maximum => 400;

        /// <summary>
        /// Gets previous space or null
        /// </summary>
        public SpaceBetweenRods PreviousSpace { get; private set; }

        /// <summary>
        /// Gets next space object or null
        /// </summary>
        public SpaceBetweenRods NextSpace { get; private set; }

        /// <summary>
        /// Sets the Space value without changing the next space
        /// In order not to start an endless cycle
        /// </summary>
        /// <param name="space"> </param>
        public void ChangeSpaceWithoutNext(double space)
        {
            _space = space;
            OnPropertyChanged(nameof(Space));
            OnPropertyChanged(nameof(SpaceBetweenCenters));
        }

        /// <summary>
        /// Copies extended and reinforcement properties data from another object
        /// </summary>
        /// <param name="spaceBetweenRods"> </param>
        public void CopyValuePropertiesNoSettersFrom(SpaceBetweenRods spaceBetweenRods)
        {
            // Copies only the space; the diameter stays at its default of zero in a clone.
            _space = spaceBetweenRods.Space;
        }

        public SpaceBetweenRods Clone()
        {
            var newSpace = new SpaceBetweenRods();
            newSpace.CopyValuePropertiesNoSettersFrom(this);
            // The clone shares neighbours with the original, but those neighbours still link back
            // to the original.
            newSpace.PreviousSpace = PreviousSpace;
            newSpace.NextSpace = NextSpace;
            return newSpace;
        }

        public bool Equals(SpaceBetweenRods other)
        {
            // Spaces within 0.01 count as equal, to allow for floating-point noise.
            if (other == null
                || Math.Abs(Space - other.Space) > 0.01
                || Minimum != other.Minimum
                || Maximum != other.Maximum)
                return false;
            
            return true;
        }

        public SpaceBetweenRodsSdo GetSaveDataObject() => new SpaceBetweenRodsSdo
        {
            Space = Space
        };
    }
}
