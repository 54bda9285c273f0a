namespace jalviTec.Utils
{
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Models;
using ModPlusAPI.Windows;
using RenbeRia.Enums;
using Reinforcement.Common.Services;
using Reinforcement.Common.Utils;

/// <summary>
/// Сервис для создания фигурных стержней
/// </summary>
public static class ReinforcementShapeCreator
{
    /// <summary>
    /// Получение кривых для создания П-образной арматуры
    /// </summary>
    /// <param name="basePoint">Базовая точка (середина дуги изгиба)</param>
    /// <param name="endsDirection">Направление концов</param>
    /// <param name="wall">Стена</param>
    /// <param name="rebarBarType">Тип стержня арматуры</param>
    /// <param name="widthInFt">Ширина в футах</param>
    /// <param name="lengthInFt">Длина в футах</param>
    /// <param name="endCoverInMm">Защитный слой в мм</param>
    public static List<Curve> GetCurvesForUShapedRebar(
      XYZ basePoint,
      XYZ endsDirection,
      AdvancedWall wall,
      RebarBarType rebarBarType,
      double widthInFt,
      double lengthInFt,
      int endCoverInMm)
    {
      // num1 is the bend radius plus half the bar diameter, the centreline radius of each bend.
      double num1 = Reinforcement.Common.Utils.CreateRebarUtils.GetRadiusForPshapedRebarInFt(rebarBarType) + RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model) / 2.0;
      // The width must hold both bends plus 1 mm; for example a 0.1 ft radius needs more than
      // about 0.203 ft of width.
      if (2.0 * num1 + RenbeRia.Utils.NumericExtensions.MmToFt(1) > widthInFt)
        return null;
      // The base point is shifted by half a diameter so it lies on the bar centreline instead of
      // the bend face.
      XYZ xyz1 = basePoint + endsDirection * (RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model) / 2.0);
      XYZ xyz2 = xyz1 + endsDirection * lengthInFt;
      XYZ p0 = xyz1 - wall.Wall.Orientation * (widthInFt / 2.0);
      XYZ xyz3 = xyz1 + wall.Wall.Orientation * (widthInFt / 2.0);
      // Rejects shapes whose base segment would be shorter than 1 mm.
      if (p0.DistanceTo(xyz3) < RenbeRia.Utils.NumericExtensions.MmToFt(1.0))
        return null;
      XYZ xyz4 = xyz2 - wall.Wall.Orientation * (widthInFt / 2.0);
      XYZ xyz5 = xyz2 + wall.Wall.Orientation * (widthInFt / 2.0);
      Line lineA = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz4, p0);
      Line lineB = RenbeRia.Utils.GeometryUtils.TryCreateLine(p0, xyz3);
      Line line1 = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz3, xyz5);
      if (lineA == null || lineB == null || line1 == null)
        return null;
      // Both legs are trimmed to the union solid with the end cover while their base ends stay
      // fixed at p0 and xyz3.
      Line line2 = RebarSketchUtils.GetLineIntersectedWithSolid(lineA, p0, wall.GetUnionSolid(), endCoverInMm);
      Line lineIntersectedWithSolid = RebarSketchUtils.GetLineIntersectedWithSolid(line1, xyz3, wall.GetUnionSolid(), endCoverInMm);
      List<Curve> shape = new List<Curve>()
      {
        line2,
        lineB,
        lineIntersectedWithSolid
      };
      // Counts the segments that pass through the wall solid itself; intersection errors are
      // ignored, and a shape with no segment inside the wall gives null.
      int num2 = 0;
      foreach (Curve bound in shape)
      {
        try
        {
          if (wall.Geometry.WallSolid.IntersectWithCurve(bound, new SolidCurveIntersectionOptions()
          {
            ResultType = SolidCurveIntersectionMode.CurveSegmentsInside
          }).SegmentCount > 0)
            ++num2;
        }
        catch
        {
        }
      }
      return num2 == 0 ? null : shape;
    }

    /// <summary>
    /// Получение кривых для создания П-образной арматуры
    /// </summary>
    /// <param name="basePoint">Точка привязки (середина дуги изгиба, между отрезками одной длины)</param>
    /// <param name="endsDirection">Направление концов</param>
    /// <param name="wall">Стена</param>
    /// <param name="rebarBarType">Тип арматурного стержня</param>
    /// <param name="widthInFt">Ширина в футах</param>
    /// <param name="firstLengthInFt">Длина первой части в футах</param>
    /// <param name="secondLengthInFt">Длина второй части в футах</param>
    /// <param name="endCoverInMm">Защитный слой в мм</param>
    /// <param name="solidForTrim">Солид для обрезки концов стержня (может быть null)</param>
    public static List<Curve> GetCurvesForUShapedRebar(
      XYZ basePoint,
      XYZ endsDirection,
      Wall wall,
      RebarBarType rebarBarType,
      double widthInFt,
      double firstLengthInFt,
      double secondLengthInFt,
      int endCoverInMm,
      Solid solidForTrim)
    {
      // Same width check as the other overload: both bends plus 1 mm must fit within widthInFt.
      double num1 = Reinforcement.Common.Utils.CreateRebarUtils.GetRadiusForPshapedRebarInFt(rebarBarType) + RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model) / 2.0;
      if (2.0 * num1 + RenbeRia.Utils.NumericExtensions.MmToFt(1) > widthInFt)
        return null;
      XYZ xyz1 = basePoint + endsDirection * (RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model) / 2.0);
      XYZ p0 = xyz1 - wall.Orientation * (widthInFt / 2.0);
      XYZ xyz2 = xyz1 + wall.Orientation * (widthInFt / 2.0);
      // The legs may differ in length, firstLengthInFt on the p0 side and secondLengthInFt on the
      // xyz2 side.
      XYZ xyz3 = p0 + endsDirection * firstLengthInFt;
      XYZ xyz4 = xyz2 + endsDirection * secondLengthInFt;
      Line lineA1 = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz3, p0);
      Line lineB = RenbeRia.Utils.GeometryUtils.TryCreateLine(p0, xyz2);
      Line lineA2 = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz2, xyz4);
      if (lineA1 == null || lineB == null || lineA2 == null)
        return null;
      // Legs are trimmed only when solidForTrim is given; otherwise the full lengths are kept.
      List<Curve> curveList = new List<Curve>()
      {
        solidForTrim != null ? RebarSketchUtils.GetLineIntersectedWithSolid(lineA1, p0, solidForTrim, endCoverInMm) : lineA1,
        lineB,
        solidForTrim != null ? RebarSketchUtils.GetLineIntersectedWithSolid(lineA2, xyz2, solidForTrim, endCoverInMm) : lineA2
      };
      return curveList;
    }

    /// <summary>Получение кривых для создания Г-образного стержня анкеровки в плиту с большим радиусом загиба</summary>
    /// <param name="basePoint">Текущее значение базовой точки анкерованной в стене арматуры</param>
    /// <param name="lengthTowardsWall">Расстояние, на которое заходит арматура в стену</param>
    /// <param name="inPlateAnchoring">Длина анкеровки арматуры в плите</param>
    /// <param name="fromBottomOffset">Смещение анкеровки арматуры от нижней грани плиты</param>
    /// <param name="inPlateDirection">Направление в сторону плиты</param>
    /// <param name="advancedPlate">Плита, в которой должна быть анкерована арматура</param>
    /// <param name="advancedWall">Стена</param>
    /// <param name="rebarBarType">Тип арматурного стержня</param>
    /// <param name="endCoverInMm">Защитный слой в мм</param>
    /// <param name="trimByWallSolid">Значение, показывает, необходимо ли проводить обрезку анкеровки арматуры по солиду стены</param>
    public static List<Curve> GetCurvesForLShapedJointRebarWithBigBend(
      XYZ basePoint,
      double lengthTowardsWall,
      double inPlateAnchoring,
      double fromBottomOffset,
      XYZ inPlateDirection,
      AdvancedPlate advancedPlate,
      AdvancedWall advancedWall,
      RebarBarType rebarBarType,
      int endCoverInMm,
      bool trimByWallSolid = true)
    {
      double diameter = RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model);
      // mmToFt is the height from the bar centre to the plate top: plate thickness minus the
      // bottom offset and half a diameter.
      double mmToFt = RenbeRia.Utils.NumericExtensions.MmToFt(advancedPlate.Thickness) - fromBottomOffset - diameter / 2.0;
      // num1 is the bend radius scaled so the anchorage fits; it is positive only when
      // inPlateAnchoring is greater than both the height and 10 diameters, or smaller than both.
      double num1 = 10.0 * diameter * (inPlateAnchoring - mmToFt) / (inPlateAnchoring - 10.0 * diameter);
      if (!(num1 > 0.0))
        return null;
      // The inner radius, centreline radius less half a diameter, must not be below the normative
      // bend radius.
      double num2 = num1 - diameter / 2.0;
      if (num2 < RenbeRia.Utils.NumericExtensions.MmToFt(RebarBendRuleService.Instance.GetNormativeBendRadiusInMm(rebarBarType)))
        return null;
      // num3 is the straight vertical run below the bend, and num4 is the horizontal run left
      // after num3 and the quarter arc length π·r/2.
      double num3 = mmToFt - num1;
      // Example: anchorage 2.0 ft, num3 0.3 ft and r 0.4 ft give num4 = 2.0 − 0.3 − 0.628 ≈ 1.07
      // ft.
      double num4 = inPlateAnchoring - num3 - Math.PI * num1 / 2.0;
      if (num4 <= 0.0)
        return null;
      XYZ xyz1 = basePoint + XYZ.BasisZ * (diameter / 2.0);
      XYZ xyz2 = xyz1 + inPlateDirection * (num1 + num4);
      XYZ xyz3 = xyz1 + inPlateDirection * num1;
      XYZ candidate = xyz1 + XYZ.BasisZ * num1;
      XYZ xyz4 = xyz1 + XYZ.BasisZ * (num1 + num3 + lengthTowardsWall);
      XYZ pcenter = xyz3 + XYZ.BasisZ * num1;
      // xyz5 is a point on the arc between its ends, on the line from the arc centre towards xyz1,
      // so Arc.Create bends the correct way.
      XYZ xyz5 = pcenter + (xyz1 - pcenter).Normalize() * num1;
      Line lineA = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz2, xyz3);
      Arc arc = Arc.Create(xyz3, candidate, xyz5);
      Line line = RenbeRia.Utils.GeometryUtils.TryCreateLine(candidate, xyz4);
      if (lineA == null || line == null)
        return null;
      // The wall leg is trimmed against the plate and wall joined, so it can run from the plate
      // into the wall.
      Solid boolean1 = BooleanOperationsUtils.ExecuteBooleanOperation(advancedPlate.Solid, advancedWall.Geometry.WallSolid, BooleanOperationsType.Union);
      List<Curve> shape = new List<Curve>()
      {
        RebarSketchUtils.GetLineIntersectedWithSolid(lineA, xyz3, advancedPlate.Solid, endCoverInMm),
        arc,
        trimByWallSolid ? RebarSketchUtils.GetLineIntersectedWithSolid(line, candidate, boolean1, endCoverInMm) : line
      };
      return shape;
    }

    /// <summary>Получение кривых для создания Г-образного стержня анкеровки в стену 
    /// и плиту со стандартным загибом</summary>
    /// <param name="basePoint">Базовая точка (точка изгиба арматуры)</param>
    /// <param name="inWallAnchoring">Анкеровка в стене в футах</param>
    /// <param name="inPlateAnchoring">Анкеровка в плите в футах</param>
    /// <param name="inPlateDirection">Направление к плите</param>
    /// <param name="advancedPlate">Плита, в которой должна быть анкерована арматура</param>
    /// <param name="advancedWall">Стена</param>
    /// <param name="rebarBarType">Тип арматурного стержня</param>
    /// <param name="endCoverInMm">Защитный слой в мм</param>
    /// <param name="trimByWallSolid">Значение, показывает, необходимо ли проводить обрезку анкеровки арматуры по солиду стены</param>
    public static List<Curve> GetCurvesForLShapedJointRebarWithStandardBend(
      XYZ basePoint,
      double inWallAnchoring,
      double inPlateAnchoring,
      XYZ inPlateDirection,
      AdvancedPlate advancedPlate,
      AdvancedWall advancedWall,
      RebarBarType rebarBarType,
      int endCoverInMm,
      bool trimByWallSolid = true)
    {
      double diameter = RenbeRia.Utils.RebarUtils.GetDiameter(rebarBarType, DiameterType.Model);
      // The bend point is raised by half a diameter so the bar centreline lies on the bar face at
      // basePoint.
      XYZ xyz1 = basePoint + XYZ.BasisZ * (diameter / 2.0);
      XYZ xyz2 = xyz1 + inPlateDirection * inPlateAnchoring;
      XYZ xyz3 = xyz1 + XYZ.BasisZ * inWallAnchoring;
      Line lineA1 = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz2, xyz1);
      Line line = RenbeRia.Utils.GeometryUtils.TryCreateLine(xyz1, xyz3);
      if (lineA1 == null || line == null)
        return null;
      Solid boolean1 = BooleanOperationsUtils.ExecuteBooleanOperation(advancedPlate.Solid, advancedWall.Geometry.WallSolid, BooleanOperationsType.Union);
      Line lineIntersectedWithSolid1 = RebarSketchUtils.GetLineIntersectedWithSolid(lineA1, xyz1, advancedPlate.Solid, endCoverInMm);
      // The plate leg is always trimmed to the plate solid; the wall leg is trimmed only when
      // trimByWallSolid is true.
      return new List<Curve>(2)
      {
        lineIntersectedWithSolid1,
        trimByWallSolid ? RebarSketchUtils.GetLineIntersectedWithSolid(line, xyz1, boolean1, endCoverInMm) : line
      };
    }

    /// <summary>
    /// Получение кривых для создания хомута, охватывающего две пары вертикальных стержней,
    /// в заданной плоскости
    /// </summary>
    /// <param name="firstLinePair">Первая пара линий</param>
    /// <param name="secondLinePair">Вторая пара линий</param>
    /// <param name="verticalBarsDiameter">Диаметр стержней вертикальной арматуры</param>
    /// <param name="stirrupDiameter">Диаметр хомута</param>
    /// <param name="plane">Плоскость для создания стержней</param>
    public static List<Curve> GetCurvesForTiedStirrup(
      VerticalLinePair firstLinePair,
      VerticalLinePair secondLinePair,
      double verticalBarsDiameter,
      double stirrupDiameter,
      Plane plane)
    {
      try
      {
        // xyz1 is the in-plane direction from the first pair to the second, and num1 is the
        // distance between the pair centres.
        XYZ xyz1 = (RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, secondLinePair.MiddlePoint) - RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, firstLinePair.MiddlePoint)).Normalize();
        XYZ rightVector = null;
        double num1 = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, secondLinePair.MiddlePoint).DistanceTo(RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, firstLinePair.MiddlePoint));
        double num2 = double.NaN;
        // The spacing across the pair comes from the first pair with both lines, otherwise the
        // second; with neither the result is null.
        if (firstLinePair.FirstLine != null && firstLinePair.SecondLine != null)
        {
          rightVector = (firstLinePair.FirstLine.GetEndPoint(0) - firstLinePair.SecondLine.GetEndPoint(0)).Normalize();
          num2 = firstLinePair.FirstLine.GetEndPoint(0).DistanceTo(firstLinePair.SecondLine.GetEndPoint(0));
        }
        else if (secondLinePair.FirstLine != null && secondLinePair.SecondLine != null)
        {
          rightVector = (secondLinePair.FirstLine.GetEndPoint(0) - secondLinePair.SecondLine.GetEndPoint(0)).Normalize();
          num2 = secondLinePair.FirstLine.GetEndPoint(0).DistanceTo(secondLinePair.SecondLine.GetEndPoint(0));
        }
        if ((object) rightVector == null)
          return null;
        // The start corner sits outside the bars by half a bar diameter plus 1.5 stirrup diameters
        // sideways and half of each diameter backwards, so the loop wraps the bar faces.
        XYZ xyz2 = RenbeRia.Utils.GeometryUtils.ProjectOnto(plane, firstLinePair.MiddlePoint) - rightVector * (num2 / 2.0 + verticalBarsDiameter / 2.0 + stirrupDiameter * 1.5) - xyz1 * (verticalBarsDiameter / 2.0 + stirrupDiameter / 2.0);
        XYZ xyz3 = xyz2 + rightVector * (num2 + verticalBarsDiameter + stirrupDiameter * 2.0);
        XYZ xyz4 = xyz3 + xyz1 * (num1 + verticalBarsDiameter + stirrupDiameter);
        XYZ xyz5 = xyz4 - rightVector * (num2 + verticalBarsDiameter + stirrupDiameter);
        // The closing end goes one stirrup diameter past the start corner, so the final leg
        // overlaps the first one instead of meeting it.
        XYZ xyz6 = xyz2 - xyz1 * stirrupDiameter + rightVector * stirrupDiameter;
        return new List<Curve>(4)
        {
          Line.CreateBound(xyz2, xyz3),
          Line.CreateBound(xyz3, xyz4),
          Line.CreateBound(xyz4, xyz5),
          Line.CreateBound(xyz5, xyz6)
        };
      }
      catch (Exception ex)
      {
        // Geometry errors such as a too-short line are shown in a message box and give null rather
        // than being rethrown.
        ExceptionBox.ShowInExceptionBox(ex);
        return null;
      }
    }

    /// <summary>
    /// Получение кривых стержней для создания окаймляющего стержня проема
    /// </summary>
    /// <param name="basePoint">Базовая точка (середина перемычки окаймляющего стержня)</param>
    /// <param name="widthInFt">Ширина в футах</param>
    /// <param name="heightInFt">Высота в футах</param>
    /// <param name="diameterInFt">Диаметр в футах</param>
    /// <param name="outsideDirection">Направление, в котором находится зона стержней</param>
    /// <param name="advancedWall">Стена</param>
    public static List<Curve> GetCurvesForOpeningTiedStirrup(
      XYZ basePoint,
      double widthInFt,
      double heightInFt,
      double diameterInFt,
      XYZ outsideDirection,
      AdvancedWall advancedWall)
    {
      double num = diameterInFt / 2.0;
      XYZ origin1 = basePoint + advancedWall.Wall.Orientation * (widthInFt / 2.0);
      XYZ origin2 = basePoint - advancedWall.Wall.Orientation * (widthInFt / 2.0);
      // The first leg is half a diameter longer than the second, and the closing leg overruns the
      // width by the same amount, so the ends overlap.
      XYZ xyz1 = origin1 + outsideDirection * (heightInFt + num);
      XYZ xyz2 = origin2 + outsideDirection * heightInFt;
      XYZ xyz3 = xyz2 + advancedWall.Wall.Orientation * (widthInFt + num);
      List<Curve> curveList = new List<Curve>(4)
      {
        Line.CreateBound(xyz1, origin1),
        Line.CreateBound(origin1, origin2),
        Line.CreateBound(origin2, xyz2),
        Line.CreateBound(xyz2, xyz3)
      };
      foreach (Curve curve in curveList)
      {
        // Every segment must have a part inside the union solid; otherwise the stirrup is rejected
        // and null is returned.
        if (RenbeRia.Utils.GeometryUtils.GetInsideLine(advancedWall.GetUnionSolid(), (Line) curve) == null)
          return null;
      }
      return curveList;
    }
    }
}
