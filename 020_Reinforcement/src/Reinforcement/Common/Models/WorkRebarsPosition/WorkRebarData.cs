using System;
using System.Linq;
using System.Windows;
using Point = System.Windows.Point;
using Autodesk.Revit.DB;
using ModPlusAPI.Abstractions;
using ModPlusAPI.Mvvm;
using RenbeRia.Utils;

namespace Reinforcement.Common.Models.WorkRebarsPosition;

/// <inheritdoc cref="ObservableObject"/> 
/// <inheritdoc cref="ICloneable{T}"/>
/// <inheritdoc cref="IEquatable{T}"/>
public class WorkRebarData : ObservableObject, ICloneable<WorkRebarData>, IEquatable<WorkRebarData>
{
    private double _diameter;
    private Point _fromColumnCenterOffset;
    private string _prefixForNumber;

    private WorkRebarData()
    {
    }

    /// <summary>
    /// Initializes a new instance of <see cref="WorkRebarData"/>
    /// </summary>
    /// <param name="relativeWorkRebarPosition"> </param>
    /// <param name="diameter"> Rebar diameter </param>
    /// <param name="fromColumnCenterOffset"> The offset relative to the center of the column </param>
    /// <param name="number"> Rebar number </param>
    public WorkRebarData(
        RelativeWorkRebarPosition relativeWorkRebarPosition,
        double diameter,
        Point fromColumnCenterOffset,
        int number)
        : this()
    {
        RelativeWorkRebarPosition = relativeWorkRebarPosition;
        Diameter = diameter;
        FromColumnCenterOffset = fromColumnCenterOffset;
        // Created last because the number's prefix is read from RelativeWorkRebarPosition.
        Number = new WorkRebarNumber(this, number);
    }

    /// <summary>
    /// Rebar number
    /// </summary>
    public WorkRebarNumber Number { get; }

    /// <summary>
    /// Gets relative position
    /// </summary>
    public RelativeWorkRebarPosition RelativeWorkRebarPosition { get; }

    /// <summary>
    /// Is corner rebar
    /// </summary>
    public bool IsCornerRebar
    {
        get
        {
            switch (RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.TopLeft:
                case RelativeWorkRebarPosition.TopRight:
                case RelativeWorkRebarPosition.BottomLeft:
                case RelativeWorkRebarPosition.BottomRight:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Is top rebar 
    /// </summary>
    public bool IsTopRebar
    {
        get
        {
            switch (RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.TopRight:
                case RelativeWorkRebarPosition.TopLeft:
                case RelativeWorkRebarPosition.Top:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Is bottom rebar 
    /// </summary>
    public bool IsBottomRebar
    {
        get
        {
            switch (RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.BottomLeft:
                case RelativeWorkRebarPosition.BottomRight:
                case RelativeWorkRebarPosition.Bottom:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Is left rebar
    /// </summary>
    public bool IsLeftRebar
    {
        get
        {
            switch (RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.TopLeft:
                case RelativeWorkRebarPosition.BottomLeft:
                case RelativeWorkRebarPosition.Left:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Is right rebar
    /// </summary>
    public bool IsRightRebar
    {
        get
        {
            switch (RelativeWorkRebarPosition)
            {
                case RelativeWorkRebarPosition.TopRight:
                case RelativeWorkRebarPosition.BottomRight:
                case RelativeWorkRebarPosition.Right:
                    return true;
                default:
                    return false;
            }
        }
    }

    /// <summary>
    /// Rebar diameter
    /// </summary>
    public double Diameter
    {
        get => _diameter;
        set
        {
            if (Equals(value, _diameter))
                return;

            _diameter = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// The offset relative to the center of the column in plan
    /// </summary>
    public Point FromColumnCenterOffset
    {
        get => _fromColumnCenterOffset;
        set
        {
            if (Equals(value, _fromColumnCenterOffset))
                return;

            _fromColumnCenterOffset = value;
            OnPropertyChanged();
        }
    }

    /// <inheritdoc />
    public WorkRebarData Clone()
    {
        // Shallow copy: the clone shares the same Number object, whose RebarData still points to
        // the original.
        return (WorkRebarData)MemberwiseClone();
    }

    /// <inheritdoc />
    public bool Equals(WorkRebarData other)
    {
        // Compares only diameter, within 0.01, and offset; position and number are ignored.
        if (other == null
            || Math.Abs(Diameter - other.Diameter) > 0.01
            || FromColumnCenterOffset != other.FromColumnCenterOffset)
            return false;
            
        return true;
    }

    /// <summary>
    /// Gets the real position of the rebar in the model
    /// </summary>
    /// <param name="columnProfileCenterPoint"> Центр профиля колонны </param>
    /// <param name="columnProfileBiggerSideVector">Обязательное направление вдоль большей стороны колонн</param>
    /// <param name="columnProfileSmallerSideVector">Обязательное направление вдоль меньшей стороны колонны</param>
    /// <returns></returns>
    public XYZ GetModelPosition(XYZ columnProfileCenterPoint, XYZ columnProfileBiggerSideVector, XYZ columnProfileSmallerSideVector)
    {
        // Offsets are stored in millimetres in the column's local axes and converted to feet for
        // the model; both vectors are taken as unit length.
        return columnProfileCenterPoint
               + columnProfileBiggerSideVector * FromColumnCenterOffset.X.MmToFt()
               + columnProfileSmallerSideVector * FromColumnCenterOffset.Y.MmToFt();
    }

    /// <summary>
    /// Gets a prefix for numbering rebar
    /// </summary>
    /// <returns></returns>
    public string GetPrefixForNumber()
    {
        // Upper-case letters of the enum name, lowercased and cached, e.g. TopLeft gives "tl" and
        // Top gives "t".
        if (string.IsNullOrEmpty(_prefixForNumber))
            _prefixForNumber = new string(RelativeWorkRebarPosition.ToString().Where(char.IsUpper).ToArray()).ToLower();

        return _prefixForNumber;
    }
}
