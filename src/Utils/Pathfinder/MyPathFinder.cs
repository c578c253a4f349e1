using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Fenvivel.Utils.Pathfinder
{
	/// <summary>
	/// A* over a float cost grid. A unit moves to any of the 8 cells around it, and a step costs
	/// what the cell stepped onto costs, the same straight or diagonal.
	/// </summary>
	public class MyPathFinder
	{
		/// <summary>
		/// Cells costing this much or more are never entered: 999999 is a cell the chunk left
		/// unfilled or a tile type with no cost of its own, 100000000 a tile the unit may not enter.
		/// </summary>
		const float ImpassableCost = 999999;

		/// <summary>
		/// Added to every step so that, of two routes costing the same, the one with fewer steps
		/// is taken, and of those the one with fewer diagonal steps.
		/// </summary>
		const float StepCost = 0.001f;
		const float DiagonalStepCost = 0.0014f;

		readonly SearchParameters searchParameters;
		readonly int width;
		readonly int height;
		PathNode[,] nodes;
		float cheapestStep;

		public MyPathFinder(SearchParameters searchParameters)
		{
			this.searchParameters = searchParameters;
			width = searchParameters.Map.GetLength(0);
			height = searchParameters.Map.GetLength(1);
		}

		/// <summary>
		/// Returns the cells to walk through, in world tile coordinates, without the start cell and
		/// ending with the end cell. The list is empty when there is no route, when start and end
		/// are the same cell, or when either lies outside the map.
		/// </summary>
		public List<Point> FindPath()
		{
			var path = new List<Point>();
			Point start = searchParameters.StartLocation;
			Point end = searchParameters.EndLocation;

			if (!IsInside(start) || !IsInside(end) || start == end)
				return path;

			InitializeNodes();

			PathNode endNode = nodes[end.X, end.Y];
			if (!endNode.IsWalkable)
				return path;

			if (Search(nodes[start.X, start.Y], endNode))
			{
				for (PathNode node = endNode; node.ParentNode != null; node = node.ParentNode)
					path.Add(new Point(node.Location.X + searchParameters.ChunkMapStartX, node.Location.Y));
				path.Reverse();
			}

			return path;
		}

		bool IsInside(Point p)
		{
			return p.X >= 0 && p.X < width && p.Y >= 0 && p.Y < height;
		}

		void InitializeNodes()
		{
			nodes = new PathNode[width, height];
			cheapestStep = float.MaxValue;

			for (int y = 0; y < height; y++)
			{
				for (int x = 0; x < width; x++)
				{
					float cost = searchParameters.Map[x, y];
					var node = new PathNode();
					node.Location = new Point(x, y);
					node.Cost = cost;
					node.IsWalkable = cost < ImpassableCost;
					node.State = NodeState.Untested;
					nodes[x, y] = node;

					if (node.IsWalkable && cost < cheapestStep)
						cheapestStep = cost;
				}
			}

			// The estimate counts the fewest steps left at the cheapest cost on the map, so it
			// never overstates the real cost.
			if (cheapestStep < 0 || cheapestStep == float.MaxValue)
				cheapestStep = 0;
			cheapestStep += StepCost;
		}

		float Estimate(Point from)
		{
			Point end = searchParameters.EndLocation;
			int steps = Math.Max(Math.Abs(end.X - from.X), Math.Abs(end.Y - from.Y));
			return steps * cheapestStep;
		}

		bool Search(PathNode startNode, PathNode endNode)
		{
			var open = new PriorityQueue<PathNode, float>();

			startNode.G = 0;
			startNode.H = Estimate(startNode.Location);
			startNode.State = NodeState.Open;
			open.Enqueue(startNode, startNode.F);

			while (open.Count > 0)
			{
				PathNode current = open.Dequeue();

				// A cell whose cost went down is queued again; its older entry is skipped here.
				if (current.State == NodeState.Closed)
					continue;
				current.State = NodeState.Closed;

				if (current == endNode)
					return true;

				for (int dy = -1; dy <= 1; dy++)
				{
					for (int dx = -1; dx <= 1; dx++)
					{
						if (dx == 0 && dy == 0)
							continue;

						int x = current.Location.X + dx;
						int y = current.Location.Y + dy;
						if (x < 0 || x >= width || y < 0 || y >= height)
							continue;

						PathNode next = nodes[x, y];
						if (!next.IsWalkable || next.State == NodeState.Closed)
							continue;

						float g = current.G + next.Cost + (dx != 0 && dy != 0 ? DiagonalStepCost : StepCost);
						if (next.State == NodeState.Untested || g < next.G)
						{
							next.G = g;
							next.H = Estimate(next.Location);
							next.ParentNode = current;
							next.State = NodeState.Open;
							open.Enqueue(next, next.F);
						}
					}
				}
			}

			return false;
		}
	}
}
