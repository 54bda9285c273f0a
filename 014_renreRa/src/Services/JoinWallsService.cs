/*
 * Merges the finishing walls and baseboards built along room boundary segments into fewer Revit
 * walls. JoinWalls first stacks walls vertically inside each non-skipped segment. It then groups
 * straight, touching walls across segments into chains and redraws the first wall of each chain
 * over the whole run, deleting the rest. JoinBaseboards does only the chain step, for baseboards.
 * Each stack or chain gets its own committed transaction, and the IsValidObject filters keep walls
 * deleted by an earlier step out of later groupings.
 */
namespace renreRa.Services;

using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using RenbeRia.Utils;
using renreRa.Models;

public class JoinWallsService
{
	/// <summary>
	/// Document in which every wall is reshaped, deleted and joined.
	/// </summary>
	private readonly Document _doc;

	public JoinWallsService(Document doc)
	{
		_doc = doc;
	}

	/// <summary>
	/// Only the CreateBaseboards walls of the segments are merged, and no geometry join with base
	/// elements is done.
	/// </summary>
	public void JoinBaseboards(List<BoundarySegmentWrapper> roomWrapperBoundarySegments)
	{
		List<FinishingWallWrapper> finishingWalls = roomWrapperBoundarySegments.SelectMany((BoundarySegmentWrapper segment) => segment.CreateBaseboards).ToList();
		foreach (List<FinishingWallWrapper> item in GetChainHorizontalWalls(finishingWalls))
		{
			List<XYZ> startPoints = item.Select((FinishingWallWrapper w) => w.Curve.GetEndPoint(0)).ToList();
			List<XYZ> endPoints = item.Select((FinishingWallWrapper w) => w.Curve.GetEndPoint(1)).ToList();
			List<XYZ> allPoints = startPoints.Concat(endPoints).ToList();
			Tuple<XYZ, XYZ> furthestPoints = GeometryUtils.GetFurthestPoints(allPoints);
			// The first wall of the chain is kept. Its location becomes a line between the two
			// furthest endpoints, so segments (0,0)-(2,0) and (2,0)-(5,0) become (0,0)-(5,0).
			LocationCurve locationCurve = item.First().WallWrapper.Wall.Location as LocationCurve;
			using (Transaction transaction = new Transaction(_doc, "Joins horizontal walls"))
			{
				FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
				// Warnings raised while reshaping or deleting go to the shared FailureProcessor
				// preprocessor, and failures are cleared if the transaction rolls back.
				failureHandlingOptions.SetClearAfterRollback(value: true);
				failureHandlingOptions.SetForcedModalHandling(value: true);
				failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
				transaction.SetFailureHandlingOptions(failureHandlingOptions);
				transaction.Start();
				locationCurve.Curve = Line.CreateBound(furthestPoints.Item1, furthestPoints.Item2);
				foreach (FinishingWallWrapper item2 in item.Skip(1))
				{
					_doc.Delete(item2.WallWrapper.Id);
				}
				transaction.Commit();
			}
		}
	}

	/// <summary>
	/// The vertical pass must run first: it deletes upper walls and removes them from CreateWalls,
	/// so the horizontal pass only sees the surviving, heightened walls.
	/// </summary>
	public void JoinWalls(List<BoundarySegmentWrapper> roomWrapperBoundarySegments, bool shouldConnectToBase)
	{
		foreach (BoundarySegmentWrapper item in roomWrapperBoundarySegments.Where((BoundarySegmentWrapper b) => !b.Skip))
		{
			JoinVerticalWalls(item);
		}
		List<FinishingWallWrapper> finishingWalls = roomWrapperBoundarySegments.SelectMany((BoundarySegmentWrapper segment) => segment.CreateWalls).ToList();
		foreach (List<FinishingWallWrapper> item2 in GetChainHorizontalWalls(finishingWalls))
		{
			List<XYZ> startPoints = item2.Select((FinishingWallWrapper w) => w.Curve.GetEndPoint(0)).ToList();
			List<XYZ> endPoints = item2.Select((FinishingWallWrapper w) => w.Curve.GetEndPoint(1)).ToList();
			List<XYZ> allPoints = startPoints.Concat(endPoints).ToList();
			Tuple<XYZ, XYZ> furthestPoints = GeometryUtils.GetFurthestPoints(allPoints);
			LocationCurve locationCurve = item2.First().WallWrapper.Wall.Location as LocationCurve;
			using (Transaction transaction = new Transaction(_doc, "Joins horizontal walls"))
			{
				FailureHandlingOptions failureHandlingOptions = transaction.GetFailureHandlingOptions();
				failureHandlingOptions.SetClearAfterRollback(value: true);
				failureHandlingOptions.SetForcedModalHandling(value: true);
				failureHandlingOptions.SetFailuresPreprocessor(FailureProcessor.Instance);
				transaction.SetFailureHandlingOptions(failureHandlingOptions);
				transaction.Start();
				locationCurve.Curve = Line.CreateBound(furthestPoints.Item1, furthestPoints.Item2);
				foreach (FinishingWallWrapper item3 in item2.Skip(1))
				{
					_doc.Delete(item3.WallWrapper.Id);
				}
				// BaseElement is read from every chain member, including members deleted just
				// above, so the kept wall is joined to each of their base walls.
				if (shouldConnectToBase)
				{
					foreach (Element item4 in item2.Select((FinishingWallWrapper w) => w.BaseElement))
					{
						// The candidate must still exist, be a Wall, belong to this document
						// rather than a linked one, and not already be joined to the kept wall.
						if (item4.IsValidObject && item4 is Wall && Equals(_doc, item4.Document) && !JoinGeometryUtils.AreElementsJoined(_doc, item2.First().WallWrapper.Wall, item4))
						{
							JoinGeometryUtils.JoinGeometry(_doc, item2.First().WallWrapper.Wall, item4);
						}
					}
				}
				transaction.Commit();
			}
		}
	}

	/// <summary>
	/// Breadth-first search over straight, valid, non-sketch-modified walls. It links walls of the
	/// same type that share an endpoint and direction and whose bottom offsets and heights differ
	/// by under 0.0001. Links are followed transitively, each wall lands in at most one chain, and
	/// lone walls are dropped.
	/// </summary>
	private List<List<FinishingWallWrapper>> GetChainHorizontalWalls(List<FinishingWallWrapper> finishingWalls)
	{
		List<List<FinishingWallWrapper>> chains = new List<List<FinishingWallWrapper>>();
		List<FinishingWallWrapper> candidateWalls = (from w in finishingWalls
			where w.WallWrapper.Wall.IsValidObject && w.Curve is Line && !w.WallWrapper.IsModifiedSketch
			select w).ToList();
		HashSet<FinishingWallWrapper> hashSet = new HashSet<FinishingWallWrapper>();
		foreach (FinishingWallWrapper item in candidateWalls)
		{
			if (hashSet.Contains(item))
			{
				continue;
			}
			List<FinishingWallWrapper> chain = new List<FinishingWallWrapper>();
			Queue<FinishingWallWrapper> queue = new Queue<FinishingWallWrapper>();
			queue.Enqueue(item);
			while (queue.Count > 0)
			{
				FinishingWallWrapper current = queue.Dequeue();
				// A wall can be queued by several neighbours before it is visited, so a failed Add
				// skips the repeat.
				if (!hashSet.Add(current))
				{
					continue;
				}
				chain.Add(current);
				// Every visited wall is compared with all candidates, so the cost grows with the
				// square of the wall count.
				foreach (FinishingWallWrapper item2 in from other in candidateWalls
					where other != current && current.WallWrapper.WallType.Id == other.WallWrapper.WallType.Id && current.WallWrapper.HasSameEndPoint(other.WallWrapper) && current.WallWrapper.HasSameDirection(other.WallWrapper) && Math.Abs(current.WallWrapper.BottomOffset - other.WallWrapper.BottomOffset) < 0.0001 && Math.Abs(current.Height - other.Height) < 0.0001
					select other)
				{
					if (!hashSet.Contains(item2))
					{
						queue.Enqueue(item2);
					}
				}
			}
			if (chain.Count > 1)
			{
				chains.Add(chain);
			}
		}
		return chains;
	}

	/// <summary>
	/// Within one segment, groups walls of the same type where one wall's top meets another's
	/// bottom within 0.0001. Each group is merged into its lowest wall, which gets the summed
	/// height.
	/// </summary>
	private void JoinVerticalWalls(BoundarySegmentWrapper boundarySegmentWrapper)
	{
		HashSet<FinishingWallWrapper> hashSet = new HashSet<FinishingWallWrapper>();
		IEnumerable<FinishingWallWrapper> enumerable = from w in boundarySegmentWrapper.CreateWalls
			where w.WallWrapper.Wall.IsValidObject && !w.WallWrapper.IsModifiedSketch
			orderby w.BottomOffset
			select w;
		// Walls are visited in rising bottom offset, so each group's seed is its lowest wall,
		// since any lower connected wall would have pulled the seed into its own group first.
		foreach (FinishingWallWrapper item in enumerable)
		{
			if (hashSet.Contains(item))
			{
				continue;
			}
			List<FinishingWallWrapper> stack = new List<FinishingWallWrapper>();
			Queue<FinishingWallWrapper> queue = new Queue<FinishingWallWrapper>();
			queue.Enqueue(item);
			while (queue.Count > 0)
			{
				FinishingWallWrapper current = queue.Dequeue();
				if (!hashSet.Add(current))
				{
					continue;
				}
				stack.Add(current);
				IEnumerable<FinishingWallWrapper> enumerable2 = from w in boundarySegmentWrapper.CreateWalls
					where w != current && !w.WallWrapper.IsModifiedSketch && w.WallWrapper.WallType.Id == current.WallWrapper.WallType.Id && (Math.Abs(current.WallTop - w.BottomOffset) < 0.0001 || Math.Abs(w.WallTop - current.BottomOffset) < 0.0001)
					select w;
				foreach (FinishingWallWrapper item2 in enumerable2)
				{
					if (!hashSet.Contains(item2))
					{
						queue.Enqueue(item2);
					}
				}
			}
			if (stack.Count <= 1)
			{
				continue;
			}
			using Transaction transaction = new Transaction(_doc, "Joins vertical walls");
			transaction.Start();
			FinishingWallWrapper finishingWallWrapper = stack.First();
			double totalHeight = finishingWallWrapper.Height;
			// Starts at 0.0, so a non-seed wall whose bottom offset is 0 adds no height.
			double previousBottomOffset = 0.0;
			foreach (FinishingWallWrapper currentFinishingWallWrapper in stack)
			{
				if (currentFinishingWallWrapper.WallWrapper.Id == finishingWallWrapper.WallWrapper.Id)
				{
					continue;
				}
				// A wall at the same bottom offset as the previously processed one is counted
				// once. For a seed of height 3 at offset 0 plus a wall of height 2 at offset 3,
				// the total is 5.
				if (Math.Abs(previousBottomOffset - currentFinishingWallWrapper.BottomOffset) > 0.0001)
				{
					totalHeight += currentFinishingWallWrapper.Height;
				}
				previousBottomOffset = currentFinishingWallWrapper.BottomOffset;
				_doc.Delete(currentFinishingWallWrapper.WallWrapper.Id);
				// Removed from CreateWalls so the horizontal pass in JoinWalls no longer sees the
				// deleted wall.
				boundarySegmentWrapper.CreateWalls.Remove(currentFinishingWallWrapper);
			}
			// The summed height is written to the kept wall's unconnected height parameter.
			finishingWallWrapper.WallWrapper.Wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).Set(totalHeight);
			transaction.Commit();
		}
	}
}
