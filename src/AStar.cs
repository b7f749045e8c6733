/*
 * Finds a path on a grid with A* over a 2D array of nodes indexed by x and z. It returns the cells
 * from the one after start through end as Vector2(x, z). GetPath2D keeps picking the open node
 * with the lowest score and expands its neighbours through GetNeighbourNodes and IsValidIndex. It
 * prices each move with DistanceBetweenNodes and, on reaching end, walks the parent links back in
 * RetracePath. The search writes its state (g, h, parent) onto the shared Node objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class AStar
{
	public Node[,] nodes;
	public AStar(Node[,] nodes)
	{
		this.nodes = nodes;
	}
	public Vector2[] GetPath2D(Node start, Node end)
	{
		List<Node> openSet = new List<Node>();
		HashSet<Node> closedSet = new HashSet<Node>();
		openSet.Add(start);
		int iterations = 0;
		while (openSet.Count > 0)
		{
			// A linear scan picks the open node with the lowest f, and on equal f the lower h. f
			// also adds the node's weight, so heavier cells are picked later.
			Node currentNode = openSet[0];
			for (int i = 1; i < openSet.Count; i++)
			{
				if (openSet[i].f < currentNode.f || openSet[i].f == currentNode.f && openSet[i].h < currentNode.h)
				{
					currentNode = openSet[i];
				}
			}
			openSet.Remove(currentNode);
			closedSet.Add(currentNode);
			// The goal is matched by coordinates, not by reference.
			if(currentNode.x == end.x && currentNode.z == end.z)
			{
				return RetracePath(start, currentNode);
			}
			List<Node> neighbours = GetNeighbourNodes(currentNode);
			for (int i = 0; i < neighbours.Count; i++)
			{
				if (closedSet.Contains(neighbours[i]))
				{
					continue;
				}
				int newMovementCostToNeighbour = currentNode.g + DistanceBetweenNodes(currentNode, neighbours[i]);
				// A neighbour not yet open always takes the new cost, whatever g it held before.
				if (newMovementCostToNeighbour < neighbours[i].g || !openSet.Contains(neighbours[i]))
				{
					neighbours[i].g = newMovementCostToNeighbour;
					neighbours[i].h = DistanceBetweenNodes(neighbours[i], end);
					neighbours[i].parent = currentNode;
					if (!openSet.Contains(neighbours[i]))
						openSet.Add(neighbours[i]);
				}
			}
			iterations++;
		}
		// When the open set runs out without reaching end, the result is an empty array.
		return new Vector2[0];
		
	}
	/// <summary>
	/// Walks parent links from end until it reaches the start coordinates. The start cell is left
	/// out and end is included, and the list is reversed so it runs from the first step to the
	/// goal.
	/// </summary>
	Vector2[] RetracePath(Node start, Node end)
	{
		List<Vector2> path = new List<Vector2>();
		Node currentNode = end;
		while (currentNode.x != start.x || currentNode.z != start.z)
		{
			path.Add(new Vector2(currentNode.x, currentNode.z));
			currentNode = currentNode.parent;
		}
		path.Reverse();
		return path.ToArray();
	}
	/// <summary>
	/// Octile distance: a diagonal step costs 14 and a straight step 10. For example, (0,0) to
	/// (3,1) gives distX 3 and distY 1, so 14*1 + 10*2 = 34.
	/// </summary>
	int DistanceBetweenNodes(Node a, Node b)
	{
		int distX = Mathf.Abs(a.x - b.x);
		int distY = Mathf.Abs(a.z - b.z);
		if (distX > distY)
			return 14 * distY + 10 * (distX - distY);
		return 14 * distX + 10 * (distY - distX);
	}
	/// <summary>
	/// Collects up to eight neighbours, diagonals included. Cells outside the array are dropped,
	/// while weight is not checked here.
	/// </summary>
	List<Node> GetNeighbourNodes(Node node)
	{
		List<Node> neighbours = new List<Node>();
		for (int x = -1; x < 2; x++)
		{
			for (int y = -1; y < 2; y++)
			{
				if (x == 0 && y == 0)
					continue;
				if(IsValidIndex(node.x + x, node.z + y))
				{
					neighbours.Add(nodes[node.x + x, node.z + y]);
				}
			}
		}
		return neighbours;
	}
	bool IsValidIndex(int x, int y)
	{
		if (x >= 0 && y >= 0 && x < nodes.GetLength(0) && y < nodes.GetLength(1))
		{
			return true;
		}
		return false;
	}
	public class Node
	{
		public int x;
		public int z;
		public int weight;
		public int g;
		public int h;
		public Node parent;
		public Node(int x, int z, int weight)
		{
			this.x = x;
			this.z = z;
			this.weight = weight;
		}
		public Node()
		{

		}
		public int f
		{
			get
			{
				return g + h + weight;
			}
		}
		public override string ToString()
		{
			return "Node(" + x + "," + z + ")";
		}
	}
}
