/*
 * Drags one straight line of a net at right angles to its orientation. Initiate records the net
 * and line while Idle. Update starts the move once the mouse travels past the threshold and then
 * passes the mouse coordinate across the line to MoveLink. Complete finalises that net, raises
 * Changed and returns to Idle.
 */
using System;
using System.Windows;

namespace Elrivia.Plc
{
	public class NetManager
	{
		private BlockDiagramView diagramView;

		private Point initialMousePosition;
		private readonly double MouseMovementThreshold = 2;

		private NetView movingNet;
		private NetView.LineView movingNetLine;

		public NetManager(BlockDiagramView diagramView)
		{
			this.diagramView = diagramView;
			Status = NetManagerStatus.Idle;
		}

		public NetManagerStatus Status { get; private set; }

		public static double Scaling { get; set; }

		public event ChangedEventHandler Changed;
		public delegate void ChangedEventHandler();

		public void Initiate(NetView netView, NetView.LineView line, Point mousePosition)
		{
			if (Status == NetManagerStatus.Idle)
			{
				movingNet = netView;
				movingNetLine = line;
				initialMousePosition = mousePosition;

				Status = NetManagerStatus.MovePending;
			}
		}

		public void Update(Point mousePosition)
		{
			if (Status == NetManagerStatus.MovePending)
			{
				if (Math.Sqrt(Math.Pow(mousePosition.X - initialMousePosition.X, 2) + Math.Pow(mousePosition.Y - initialMousePosition.Y, 2)) > MouseMovementThreshold)
				{
					Status = NetManagerStatus.MoveInProgress;
				}
			}
			if (Status == NetManagerStatus.MoveInProgress)
			{
				// A horizontal line can only shift up or down, so only the mouse Y is used; a
				// vertical line uses X. The value is in view units, and MoveLink converts it.
				if (movingNetLine.Orientation == Orientation.Horizontal)
				{
					movingNet.MoveLink(movingNetLine, mousePosition.Y);
				}
				else
				{
					movingNet.MoveLink(movingNetLine, mousePosition.X);
				}
			}
		}

		public void Complete()
		{
			// Only this net is finalised. A press that never became a drag returns to Idle without
			// raising Changed.
			if (Status == NetManagerStatus.MoveInProgress)
			{
				movingNet.Finalise();
				if (Changed != null)
				{
					Changed();
				}
			}
			Status = NetManagerStatus.Idle;
		}
	}
}
