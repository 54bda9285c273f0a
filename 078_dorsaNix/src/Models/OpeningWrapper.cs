/*
 * Wraps a Revit door or window instance, possibly from a linked model, and reads its position,
 * facing, host, size, door flag and the rooms it joins per phase, all at construction. Geometry
 * from a link is moved into host-model coordinates with the link's total transform, so later
 * geometry works in one space. HelpLines lazily builds short probe lines through the opening,
 * either across its host wall or along its facing, plus raised copies, for room lookup. Identity
 * is the element id together with the link instance id, and both Equals and GetHashCode use these.
 */
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Document = Autodesk.Revit.DB.Document;

namespace dorsaNix.Models
{
	/// <summary>
	/// Класс-обертка для проема
	/// </summary>
	public class OpeningWrapper : IEquatable<OpeningWrapper>
	{
		/// <summary>
		/// Cache for HelpLines. It is filled on first access and never rebuilt, so it reflects only
		/// what the constructor captured.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private List<Line> _helpLines;

		/// <summary>
		/// Экземпляр класса-обертки для проема
		/// </summary>
		/// <param name="familyInstance">Проем</param>
		/// <param name="revitLinkInstance">Экземпляр связи, если проем находится в ней</param>
		public OpeningWrapper(FamilyInstance familyInstance, RevitLinkInstance revitLinkInstance)
		{
			// Any failure while reading the instance is rethrown with the element id in the
			// message, keeping the original as the inner exception.
			try
			{
				RevitLinkInstance = revitLinkInstance;
				Id = familyInstance.Id;
				var opHeightParam = familyInstance.get_Parameter(BuiltInParameter.FAMILY_ROUGH_HEIGHT_PARAM);
				// Rough sizes are converted to millimetres only for the door test below. A missing
				// parameter gives NaN, which makes both size comparisons false.
				var opHeight = opHeightParam?.AsDouble().FtToMm() ?? double.NaN;
				var opWidthParam = familyInstance.get_Parameter(BuiltInParameter.FAMILY_ROUGH_WIDTH_PARAM);
				var opWidth = opWidthParam?.AsDouble().FtToMm() ?? double.NaN;
				// && binds tighter than ||, so every door-category instance qualifies. Windows
				// count only when very low and wide, e.g. rough height 40 mm with width 2400 mm.
				IsDoor = familyInstance.Category.Is(BuiltInCategory.OST_Doors) ||
				         familyInstance.Category.Is(BuiltInCategory.OST_Windows) && opHeight <= 50d &&
				         opWidth > 2000d;
				if (familyInstance.Location is LocationPoint locationPoint)
				{
					LocationPoint = locationPoint.Point;
				}
				else
				{
					// Without a point location, the bounding box gives a fallback: its plan centre
					// at the lowest Z. If there is no box, LocationPoint is not set here.
					var bb = familyInstance.get_BoundingBox(null);
					if (bb != null)
					{
						var c = (bb.Min + bb.Max) / 2.0;
						LocationPoint = new XYZ(c.X, c.Y, Math.Min(bb.Min.Z, bb.Max.Z));
					}
				}

				FacingOrientation = familyInstance.FacingOrientation;
				if (revitLinkInstance != null)
				{
					IsFromLink = true;
					// Point and facing are moved into the host model's coordinates so they can be
					// used together with host geometry.
					var tr = revitLinkInstance.GetTotalTransform();
					LocationPoint = tr.OfPoint(LocationPoint);
					FacingOrientation = tr.OfVector(FacingOrientation);
				}

				Host = familyInstance.Host;

				// Phase rooms are read once here; the static GetPhaseRooms decides which phases
				// get entries.
				PhaseRooms = GetPhaseRooms(familyInstance);

				// Width stays in Revit internal units, unlike the rough sizes above. The instance
				// parameter is tried first, then the type parameter.
				Width = double.NaN;
				var widthParam1 = familyInstance.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
				if (widthParam1 != null && widthParam1.StorageType == StorageType.Double)
					Width = widthParam1.AsDouble();
				if (double.IsNaN(Width) || Width == 0)
				{
					var widthParam2 = familyInstance.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM);
					if (widthParam2 != null && widthParam2.StorageType == StorageType.Double)
						Width = widthParam2.AsDouble();
				}

				if (double.IsNaN(Width) || Width == 0)
				{
					var type = familyInstance.Document.GetElement(familyInstance.GetTypeId());
					if (type != null
					    && type.get_Parameter(BuiltInParameter.FAMILY_WIDTH_PARAM) is Parameter widthParam3
					    && widthParam3.StorageType == StorageType.Double)
					{
						Width = widthParam3.AsDouble();
					}
				}

				// A zero from every source becomes NaN, so callers test one value. GetHelpLines
				// then uses a 200 mm default side offset instead.
				if (Width == 0)
					Width = double.NaN;

				// Height follows the same instance-then-type lookup. NaN here makes GetHelpLines
				// raise copies by 200 mm instead of half the height.
				Height = double.NaN;
				var heightParam1 = familyInstance.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM);
				if (heightParam1 != null && heightParam1.StorageType == StorageType.Double)
					Height = heightParam1.AsDouble();

				if (double.IsNaN(Height) || Height == 0)
				{
					var type = familyInstance.Document.GetElement(familyInstance.GetTypeId());
					if (type != null
					    && type.get_Parameter(BuiltInParameter.FAMILY_HEIGHT_PARAM) is Parameter heightParam2
					    && heightParam2.StorageType == StorageType.Double)
					{
						Height = heightParam2.AsDouble();
					}
				}

				if (Height == 0)
					Height = double.NaN;
			}
			catch (Exception exception)
			{
				throw new Exception(
					$"Failed determinate opening {familyInstance.Id}: {exception.Message}",
					exception);
			}
		}

		/// <summary>
		/// Экземпляр класса-обертки для проема
		/// </summary>
		/// <param name="familyInstance">Проем</param>
		/// <param name="revitLinkInstance">Экземпляр связи, если проем находится в ней</param>
		/// <param name="host">Хост, если он отличается от хоста проема. Иногда вместо Autodesk.Revit.DB.Wall хост равен null</param>
		public OpeningWrapper(FamilyInstance familyInstance, RevitLinkInstance revitLinkInstance, Element host)
			: this(familyInstance, revitLinkInstance)
		{
			// This runs after the main constructor, so the given host replaces
			// familyInstance.Host, even when it is null.
			Host = host;
		}

		/// <summary>
		/// ID
		/// </summary>
		public ElementId Id { get; }

		/// <summary>
		/// Положение проема
		/// </summary>
		public XYZ LocationPoint { get; }

		/// <summary>
		/// Ориентация экземпляра семейства в плане
		/// </summary>
		public XYZ FacingOrientation { get; }

		/// <summary>
		/// Хост проема
		/// </summary>
		public Element Host { get; }

		/// <summary>
		/// Дверь?
		/// </summary>
		public bool IsDoor { get; }

		/// <summary>
		/// Словарь, где ключом является ID фазы, а значением - экземпляр класса <see cref="OpeningPhaseRooms"/>
		/// </summary>
		public IReadOnlyDictionary<ElementId, OpeningPhaseRooms> PhaseRooms { get; }

		/// <summary>
		/// Проем из связи?
		/// </summary>
		public bool IsFromLink { get; }

		/// <summary>
		/// Экземпляр связи
		/// </summary>
		public RevitLinkInstance RevitLinkInstance { get; }

		/// <summary>
		/// Ширина проема
		/// </summary>
		public double Width { get; }

		/// <summary>
		/// Высота проема
		/// </summary>
		public double Height { get; }

		/// <summary>
		/// Вспомогательные линии для поиска помещений
		/// </summary>
		public List<Line> HelpLines => _helpLines ?? (_helpLines = GetHelpLines().ToList());

		/// <summary>
		/// Получить экземпляр класса <see cref="OpeningPhaseRooms"/> по номеру фазы
		/// </summary>
		public OpeningPhaseRooms GetPhaseRooms(ElementId phaseId)
		{
			// A null phase id, or a phase with no entry, falls back to the entry stored under
			// InvalidElementId. That entry exists only when no phase produced one; otherwise the
			// result is null.
			if (phaseId != null && PhaseRooms.TryGetValue(phaseId, out var pr))
				return pr;

			if (PhaseRooms.TryGetValue(ElementId.InvalidElementId, out pr))
				return pr;

			return null;
		}

		/// <inheritdoc/>
		public bool Equals(OpeningWrapper other)
		{
			if (other == null)
				return false;
			if (ReferenceEquals(this, other))
				return true;

			// The same element id from different links, or from a link and the host model, gives
			// unequal wrappers. Two unlinked wrappers compare null link ids as equal.
			return Equals(Id, other.Id)
			       && Equals(RevitLinkInstance?.Id, other.RevitLinkInstance?.Id);
		}

		/// <inheritdoc/>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			// An exact type match keeps equality symmetric if derived wrapper types are compared.
			if (obj.GetType() != GetType())
				return false;

			return Equals((OpeningWrapper)obj);
		}

		/// <inheritdoc/>
		public override int GetHashCode()
		{
			// Built from the element id and the link instance id, the same values Equals compares.
			if (RevitLinkInstance != null)
				return Id.GetHashCode() ^ RevitLinkInstance.Id.GetHashCode();
			return Id.GetHashCode();
		}

		/// <inheritdoc/>
		public override string ToString()
		{
			return Id.ToString();
		}

		/// <summary>
		/// Adds one entry per phase in which the instance is new, existing or temporary; other
		/// statuses are skipped. An error on one phase skips only that phase.
		/// </summary>
		private static Dictionary<ElementId, OpeningPhaseRooms> GetPhaseRooms(FamilyInstance familyInstance)
		{
			var result = new Dictionary<ElementId, OpeningPhaseRooms>();
			try
			{
				foreach (var phase in familyInstance.Document.Phases.Cast<Phase>())
				{
					try
					{
						var status = familyInstance.GetPhaseStatus(phase.Id);
						if (status != ElementOnPhaseStatus.New &&
						    status != ElementOnPhaseStatus.Existing &&
						    status != ElementOnPhaseStatus.Temporary)
						{
							continue;
						}

						result[phase.Id] = new OpeningPhaseRooms(
							phase.Id,
							phase.Name,
							familyInstance.get_FromRoom(phase),
							familyInstance.get_ToRoom(phase),
							familyInstance.get_Room(phase));
					}
					catch
					{
						// ignore
					}
				}
			}
			catch
			{
				// ignore
			}
			finally
			{
				// Возможно у пользователя нет фаз, либо нет этой информации. В таком случае добавляем с InvalidElementId
				if (result.Count == 0)
				{
					// The finally block runs even when reading the phase list fails. An empty
					// result therefore still gets a phase-less entry from Room, FromRoom and
					// ToRoom when those can be read.
					try
					{
						result[ElementId.InvalidElementId] = new OpeningPhaseRooms(
							ElementId.InvalidElementId,
							string.Empty,
							familyInstance.FromRoom,
							familyInstance.ToRoom,
							familyInstance.Room);
					}
					catch
					{
						// ignore
					}
				}
			}

			return result;
		}

		/// <summary>
		/// tr lifts a line by half the opening height, or by 200 mm when the height is unknown;
		/// e.g. a 2100 mm opening gives copies 1050 mm higher. Hosts that are neither host objects
		/// nor family instances yield no lines.
		/// </summary>
		private IEnumerable<Line> GetHelpLines()
		{
			if (LocationPoint == null)
				yield break;

			var pt = LocationPoint;
			var h = Height;
			if (double.IsNaN(h))
			{
				h = 200d.MmToFt();
			}
			else
			{
				h /= 2.0;
			}

			var tr = Transform.CreateTranslation(XYZ.BasisZ * h);

			if (Host is HostObject hostObject)
			{
				Wall wall = null;
				double wallWidth;
				// Only a Wall keeps a reference for its location line. A FaceWall takes its
				// thickness from its WallType and then uses the facing-based branch below.
				if (hostObject is Wall hostObjectWall)
				{
					wall = hostObjectWall;
					wallWidth = wall.Width;
				}
				else if (hostObject is FaceWall faceWall &&
				         hostObject.Document.GetElement(faceWall.GetTypeId()) is WallType wallType)
				{
					wallWidth = wallType.Width;
				}
				else
				{
					yield break;
				}

				if (wall?.Location is LocationCurve locationCurve &&
				    locationCurve.Curve is Line wallLine)
				{
					var orientation = wall.Orientation;
					if (IsFromLink)
						orientation = RevitLinkInstance.GetTotalTransform().OfVector(orientation);
					// The line crosses the wall through the opening and reaches 700 mm past each
					// face. A 300 mm wall gives 850 mm on each side, 1700 mm in total.
					var wallTranslatedHelpLine = GeometryUtils.TryCreateLine(
						pt - ((wallWidth / 2.0) + 700.0.MmToFt()) * orientation,
						pt + ((wallWidth / 2.0) + 700.0.MmToFt()) * orientation);
					if (wallTranslatedHelpLine != null)
					{
						yield return wallTranslatedHelpLine;
						// Side copies shift along the wall by a quarter of the opening width, e.g.
						// 225 mm for a 900 mm opening. In this branch the centre line gets no
						// raised copy.
						var offset = double.IsNaN(Width) ? 200.0.MmToFt() : Width / 4.0;
						var wallDirection = wallLine.Direction;
						if (IsFromLink)
							wallDirection = RevitLinkInstance.GetTotalTransform().OfVector(wallDirection);

						if (wallTranslatedHelpLine.CreateTransformed(
							    Transform.CreateTranslation(wallDirection * offset)) is Line lineA)
						{
							yield return lineA;
							yield return (Line)lineA.CreateTransformed(tr);
						}

						if (wallTranslatedHelpLine.CreateTransformed(
							    Transform.CreateTranslation(wallDirection.Negate() * offset)) is Line lineB)
						{
							yield return lineB;
							yield return (Line)lineB.CreateTransformed(tr);
						}
					}
				}
				else
				{
					// Walls without a straight location line, and face walls, run the probe along
					// FacingOrientation. This gives only a raised copy and no side offsets.
					var wallTranslatedHelpLine = GeometryUtils.TryCreateLine(
						pt - ((wallWidth / 2.0) + 700.0.MmToFt()) * FacingOrientation,
						pt + ((wallWidth / 2.0) + 700.0.MmToFt()) * FacingOrientation);
					if (wallTranslatedHelpLine != null)
					{
						yield return wallTranslatedHelpLine;
						yield return (Line)wallTranslatedHelpLine.CreateTransformed(tr);
					}
				}
			}
			else if (Host is FamilyInstance)
			{
				// Openings hosted by another family instance get the facing-based set with the
				// fixed 700 mm tail.
				foreach (var line in GetHelpLinesByFacingOrientation(pt, tr, 700.0.MmToFt()))
				{
					yield return line;
				}
			}
		}

		/// <summary>
		/// Получить вспомогательные линии вдоль FacingOrientation через точку pt
		/// </summary>
		private IEnumerable<Line> GetHelpLinesByFacingOrientation(XYZ pt, Transform heightTransform, double tail)
		{
			// Yields up to six lines: the probe along the plan facing, its raised copy, and one
			// shifted line to each side, each also with a raised copy.
			if (FacingOrientation == null)
				yield break;

			// 1. Создаем вектор направления без вертикальной составляющей
			XYZ facing = new XYZ(FacingOrientation.X, FacingOrientation.Y, 0);

			// 2. Проверяем и нормализуем
			if (facing.IsZeroLength())
				yield break; // ориентация строго по Z (Вверх или Вниз)

			facing = facing.Normalize();

			// 3. Определяем направление "вбок" (в плане перпендикулярно ориентации)
			XYZ side = facing.CrossProduct(XYZ.BasisZ).Normalize();

			// 4. Создаём базовую линию
			var helpLine = GeometryUtils.TryCreateLine(
				pt - tail * facing,
				pt + tail * facing);

			if (helpLine == null) yield break;
			yield return helpLine;

			// 5. Копия выше
			yield return (Line)helpLine.CreateTransformed(heightTransform);

			// 6. Оффсет вбок на 1/4 ширины
			double sideOffset = double.IsNaN(Width) ? 200.0.MmToFt() : (Width / 4.0);

			// side is the plan perpendicular found as facing × Z. Both signs are used, so the sign
			// of the cross product does not change the result.
			foreach (var direction in new[] { side, side.Negate() })
			{
				var translatedCurve = helpLine.CreateTransformed(Transform.CreateTranslation(direction * sideOffset));
				if (translatedCurve is Line translatedLine)
				{
					yield return translatedLine;
					yield return (Line)translatedLine.CreateTransformed(heightTransform);
				}
			}
		}
	}
}
