/*
 * Drags blocks, internal connectors and comment boxes across a block diagram, alone or as a group,
 * and keeps every moved item on the paper. An Initiate overload works only while Idle: it
 * snapshots the items and their start positions and enters MovePending. Update switches to
 * MoveInProgress once the mouse passes the threshold, then places every item at its start position
 * plus one shared, clamped offset. Complete finalises the diagram's nets, raises Changed and
 * returns to Idle. MoveOnce does the same snapshot, clamp and move in one call for a given offset.
 * Nets whose connection points all move with the group are shape-locked while positions are
 * written.
 */
using System;
using System.Collections.Generic;
using System.Windows;

using Elrivia.Collections;

namespace Elrivia.Plc
{
	public class MoveManager
	{
		private readonly BlockDiagramView diagramView;

		private Point initialMousePosition;
		/// <summary>
		/// Distance, in mouse-position units, that must be exceeded before a pending move becomes a
		/// real one, so a click with slight jitter moves nothing.
		/// </summary>
		private readonly double MouseMovementThreshold = 2;

		/// <summary>
		/// Each position list is index-aligned with its item list, so entry i holds the start
		/// position of item i. Every move is computed from these snapshots rather than from current
		/// positions, so repeated Update calls do not add up.
		/// </summary>
		private readonly List<Point> movingBlockPositions = new List<Point>();
		private readonly List<BlockView> movingBlocks = new List<BlockView>();
		private readonly List<CommentBoxView> movingCommentBoxes = new List<CommentBoxView>();
		private readonly List<Point> movingCommentBoxPositions = new List<Point>();
		private readonly List<Point> movingConnectorPositions = new List<Point>();
		private readonly List<InternalConnectorView> movingConnectors = new List<InternalConnectorView>();
		/// <summary>
		/// Nets whose output and all inputs sit on moving items; only the group overload of
		/// Initiate and MoveOnce fill this list.
		/// </summary>
		private readonly List<NetView> movingNets = new List<NetView>();

		public MoveManager(BlockDiagramView diagramView)
		{
			this.diagramView = diagramView;
			Status = MoveManagerStatus.Idle;
		}

		public MoveManagerStatus Status { get; private set; }

		public static double Scaling { get; set; }

		public event ChangedEventHandler Changed;
		public delegate void ChangedEventHandler();

		/// <summary>
		/// Starts a single-block move and is ignored unless Idle, so a second press during a drag
		/// cannot replace the snapshot. The block is raised so it is drawn over the others. No nets
		/// are collected here, so none are shape-locked.
		/// </summary>
		public void Initiate(BlockView blockView, Point mousePosition)
		{
			if (Status == MoveManagerStatus.Idle)
			{
				movingBlockPositions.Clear();
				movingBlocks.Clear();
				movingConnectorPositions.Clear();
				movingConnectors.Clear();
				movingNets.Clear();
				movingCommentBoxPositions.Clear();
				movingCommentBoxes.Clear();

				movingBlocks.Add(blockView);
				movingBlockPositions.Add(blockView.Position);
				this.initialMousePosition = mousePosition;
				blockView.BringToFront();

				Status = MoveManagerStatus.MovePending;
			}
		}

		/// <summary>
		/// Comment-box counterpart of the single-block overload; it collects no nets either.
		/// </summary>
		public void Initiate(CommentBoxView commentBoxView, Point mousePosition)
		{
			if (Status == MoveManagerStatus.Idle)
			{
				movingBlockPositions.Clear();
				movingBlocks.Clear();
				movingConnectorPositions.Clear();
				movingConnectors.Clear();
				movingNets.Clear();
				movingCommentBoxes.Clear();

				movingCommentBoxes.Add(commentBoxView);
				movingCommentBoxPositions.Clear();
				movingCommentBoxPositions.Add(commentBoxView.Position);
				this.initialMousePosition = mousePosition;

				Status = MoveManagerStatus.MovePending;
			}
		}

		/// <summary>
		/// Same as the other single-item overloads, for one internal connector.
		/// </summary>
		public void Initiate(InternalConnectorView connectorView, Point mousePosition)
		{
			if (Status == MoveManagerStatus.Idle)
			{
				movingBlockPositions.Clear();
				movingBlocks.Clear();
				movingConnectorPositions.Clear();
				movingConnectors.Clear();
				movingNets.Clear();
				movingCommentBoxPositions.Clear();
				movingCommentBoxes.Clear();

				movingConnectors.Add(connectorView);
				movingConnectorPositions.Add(connectorView.Position);
				this.initialMousePosition = mousePosition;

				Status = MoveManagerStatus.MovePending;
			}
		}

		/// <summary>
		/// Starts a group move from the selection collections. Nets are tested only after the
		/// blocks and connectors are recorded, because PossibleToShapeLock checks them against the
		/// moving lists.
		/// </summary>
		public void Initiate(IReadCollection<BlockView> blockViews, IReadCollection<InternalConnectorView> connectorViews, IReadCollection<NetView> netViews, IReadCollection<CommentBoxView> commentBoxViews, Point mousePosition)
		{
			if (Status == MoveManagerStatus.Idle)
			{
				movingBlockPositions.Clear();
				movingBlocks.Clear();
				foreach (BlockView blockView in blockViews)
				{
					movingBlocks.Add(blockView);
					movingBlockPositions.Add(blockView.Position);
					blockView.BringToFront();
				}
				movingConnectorPositions.Clear();
				movingConnectors.Clear();
				foreach (InternalConnectorView connectorView in connectorViews)
				{
					movingConnectors.Add(connectorView);
					movingConnectorPositions.Add(connectorView.Position);
				}
				movingNets.Clear();
				foreach (var netView in netViews)
				{
					if (PossibleToShapeLock(netView, movingBlocks, movingConnectors))
					{
						movingNets.Add(netView);
					}
				}
				movingCommentBoxPositions.Clear();
				movingCommentBoxes.Clear();
				foreach (CommentBoxView commentBoxView in commentBoxViews)
				{
					movingCommentBoxes.Add(commentBoxView);
					movingCommentBoxPositions.Add(commentBoxView.Position);
				}
				this.initialMousePosition = mousePosition;

				Status = MoveManagerStatus.MovePending;
			}
		}

		/// <summary>
		/// Called on each mouse move. The offset is always measured from the press point, not from
		/// the previous Update, so each call sets absolute positions.
		/// </summary>
		public void Update(Point mousePosition)
		{
			if (Status == MoveManagerStatus.MovePending)
			{
				// Euclidean distance check. From a press at (10,10), a mouse at (11,11) is about
				// 1.41 away and stays pending, while (12,12) is about 2.83 away and starts the
				// move.
				if (Math.Sqrt(Math.Pow(mousePosition.X - initialMousePosition.X, 2) + Math.Pow(mousePosition.Y - initialMousePosition.Y, 2)) > MouseMovementThreshold)
				{
					Status = MoveManagerStatus.MoveInProgress;
				}
			}
			// Not an else: the Update that crosses the threshold also moves the items.
			if (Status == MoveManagerStatus.MoveInProgress)
			{
				Point requestedDistance = new Point(mousePosition.X - initialMousePosition.X, mousePosition.Y - initialMousePosition.Y);
				Point distance = ArbitrateMoveDistance(requestedDistance);

				MoveItems(distance);
			}
		}

		/// <summary>
		/// A press that never crossed the threshold ends here without finalising nets or raising
		/// Changed. Status returns to Idle in either case.
		/// </summary>
		public void Complete()
		{
			if (Status == MoveManagerStatus.MoveInProgress)
			{
				// Every net in the diagram is finalised, not only those in movingNets.
				foreach (NetView netView in this.diagramView.NetViews)
				{
					netView.Finalise();
				}
				if (Changed != null)
				{
					Changed();
				}
			}
			Status = MoveManagerStatus.Idle;
		}

		/// <summary>
		/// One-step move by a given offset. It takes the same snapshot as the group Initiate,
		/// clamps and applies the offset, finalises all nets and raises Changed. It does nothing
		/// unless Idle and leaves Status unchanged.
		/// </summary>
		public void MoveOnce(IReadCollection<BlockView> blockViews, IReadCollection<InternalConnectorView> connectorViews, IReadCollection<NetView> netViews, IReadCollection<CommentBoxView> commentBoxViews, Point requestedDistance)
		{
			if (Status == MoveManagerStatus.Idle)
			{
				movingBlockPositions.Clear();
				movingBlocks.Clear();
				foreach (BlockView blockView in blockViews)
				{
					movingBlocks.Add(blockView);
					movingBlockPositions.Add(blockView.Position);
					blockView.BringToFront();
				}
				movingConnectorPositions.Clear();
				movingConnectors.Clear();
				foreach (InternalConnectorView connectorView in connectorViews)
				{
					movingConnectors.Add(connectorView);
					movingConnectorPositions.Add(connectorView.Position);
				}
				movingNets.Clear();
				foreach (NetView netView in netViews)
				{
					if (PossibleToShapeLock(netView, movingBlocks, movingConnectors))
					{
						movingNets.Add(netView);
					}
				}
				movingCommentBoxPositions.Clear();
				movingCommentBoxes.Clear();
				foreach (CommentBoxView commentBoxView in commentBoxViews)
				{
					movingCommentBoxes.Add(commentBoxView);
					movingCommentBoxPositions.Add(commentBoxView.Position);
				}
				Point distance = ArbitrateMoveDistance(requestedDistance);
				MoveItems(distance);
				foreach (NetView netView in this.diagramView.NetViews)
				{
					netView.Finalise();
				}
				if (Changed != null)
				{
					Changed();
				}
			}
		}

		/// <summary>
		/// Shrinks the requested offset so that no moving item leaves the paper on either axis,
		/// keeping 0 &lt;= position and position + size &lt;= paper size. The limit is tightened
		/// item by item, so the item with the least room sets the offset for the whole group and
		/// the group keeps its layout. Example: paper width 100, block at X 30 with width 40,
		/// request X +50: room is 100 - 30 - 40 = 30, so X becomes 30. A request of -50 is cut to
		/// -30.
		/// </summary>
		private Point ArbitrateMoveDistance(Point requestedDistance)
		{
			Point distance = new Point(requestedDistance.X, requestedDistance.Y);

			for (int i = 0; i < movingBlocks.Count; i++)
			{
				// The sign of the request picks which edge to check; a zero request takes the
				// right or bottom branch.
				if (requestedDistance.X < 0)
				{
					double offset = movingBlockPositions[i].X;
					if (distance.X < -offset)
					{
						distance.X = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperWidth - movingBlockPositions[i].X - movingBlocks[i].Width);
					if (distance.X > offset)
					{
						distance.X = offset;
					}
				}
				if (requestedDistance.Y < 0)
				{
					double offset = movingBlockPositions[i].Y;
					if (distance.Y < -offset)
					{
						distance.Y = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperHeight - movingBlockPositions[i].Y - movingBlocks[i].Height);
					if (distance.Y > offset)
					{
						distance.Y = offset;
					}
				}
			}
			for (int i = 0; i < movingConnectors.Count; i++)
			{
				if (requestedDistance.X < 0)
				{
					double offset = movingConnectorPositions[i].X;
					if (distance.X < -offset)
					{
						distance.X = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperWidth - movingConnectorPositions[i].X - movingConnectors[i].Width);
					if (distance.X > offset)
					{
						distance.X = offset;
					}
				}
				if (requestedDistance.Y < 0)
				{
					double offset = movingConnectorPositions[i].Y;
					if (distance.Y < -offset)
					{
						distance.Y = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperHeight - movingConnectorPositions[i].Y - movingConnectors[i].Height);
					if (distance.Y > offset)
					{
						distance.Y = offset;
					}
				}
			}
			for (int i = 0; i < movingCommentBoxes.Count; i++)
			{
				if (requestedDistance.X < 0)
				{
					double offset = movingCommentBoxPositions[i].X;
					if (distance.X < -offset)
					{
						distance.X = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperWidth - movingCommentBoxPositions[i].X - movingCommentBoxes[i].Width);
					if (distance.X > offset)
					{
						distance.X = offset;
					}
				}
				if (requestedDistance.Y < 0)
				{
					double offset = movingCommentBoxPositions[i].Y;
					if (distance.Y < -offset)
					{
						distance.Y = -offset;
					}
				}
				else
				{
					double offset = (diagramView.PaperHeight - movingCommentBoxPositions[i].Y - movingCommentBoxes[i].Height);
					if (distance.Y > offset)
					{
						distance.Y = offset;
					}
				}
			}

			return distance;
		}

		/// <summary>
		/// Writes start position plus offset to each moving item. Nets in movingNets have
		/// IsShapeLocked set before the position writes and cleared after them.
		/// </summary>
		private void MoveItems(Point relativePosition)
		{
			foreach (NetView movingNet in movingNets)
			{
				movingNet.IsShapeLocked = true;
			}
			for (int i = 0; i < movingBlocks.Count; i++)
			{
				movingBlocks[i].Position = new Point(movingBlockPositions[i].X + relativePosition.X, movingBlockPositions[i].Y + relativePosition.Y);
			}
			for (int i = 0; i < movingConnectors.Count; i++)
			{
				movingConnectors[i].Position = new Point(movingConnectorPositions[i].X + relativePosition.X, movingConnectorPositions[i].Y + relativePosition.Y);
			}
			for (int i = 0; i < movingCommentBoxes.Count; i++)
			{
				movingCommentBoxes[i].Position = new Point(movingCommentBoxPositions[i].X + relativePosition.X, movingCommentBoxPositions[i].Y + relativePosition.Y);
			}
			foreach (NetView movingNet in movingNets)
			{
				movingNet.IsShapeLocked = false;
			}
		}

		/// <summary>
		/// True only if the net's output connection point and every one of its input connection
		/// points belong to a moving block or connector. Comment boxes have no connection points
		/// and play no part. The list of moving points is rebuilt on each call.
		/// </summary>
		private bool PossibleToShapeLock(NetView netView, List<BlockView> blockViews, List<InternalConnectorView> connectorViews)
		{
			List<ConnectionPoint> movingConnectionPoints = new List<ConnectionPoint>();
			foreach (BlockView blockView in blockViews)
			{
				foreach (ConnectionPointView connectionPointView in blockView.ConnectionPoints)
				{
					movingConnectionPoints.Add(connectionPointView.ConnectionPoint);
				}
			}

			foreach (var connectorView in connectorViews)
			{
				movingConnectionPoints.Add(connectorView.ConnectionPoint.ConnectionPoint);
			}

			if (!movingConnectionPoints.Contains(netView.Net.OutputConnectionPoint))
			{
				return false;
			}
			foreach (ConnectionPoint connectionPoint in netView.Net.InputConnectionPoints)
			{
				if (!movingConnectionPoints.Contains(connectionPoint))
				{
					return false;
				}
			}

			return true;
		}
	}
}
