/*
 * Finds grid routes with an A* search over blockMap. Each Node holds the search state for one
 * cell, and its hs is the Manhattan distance to the static toNode, so hs is only meaningful once
 * FindRoute has set toNode. FindRoute first resets the nodes, then moves the target to a cell
 * where a character can stop, and seeds the open list with the start. FindNext then expands nodes
 * recursively, always taking the open node with the lowest fs. Finally, prevNode links are walked
 * back from the target to build the route, which is passed to the callback.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;

public class RouteFinder : MonoBehaviour {

	[System.Serializable]
	public class Node{

		public BlockCell cell;

		public bool done;

		public Node prevNode;

		public bool isTo;

		public bool isFrom;

		public bool isRoute;

		public int fs; // f(x)

		public int gs; // g(x)

		public Node(int row, int col){
			this.cell = new BlockCell (row, col);
			Init ();
		}

		public int hs{ // h(x)
			get {
				return Mathf.Abs(cell.col - toNode.cell.col) + Mathf.Abs(cell.row - toNode.cell.row);
			}
		}

		public void Init(){
			// MaxValue marks a node as not yet reached, so the first time UpdateScore reaches it
			// the path always counts as better.
			fs = gs = int.MaxValue;
			done = false;
			prevNode = null;
			isTo = false;
			isFrom = false;
			isRoute = false;
		}
	}

	static Node toNode;

	int rowNum;

	int colNum;

	BlockInfo[][] blockMap;

	Node[][] nodes;

	bool isFinding;

	List<Node> openList = new List<Node> ();

	List<BlockInfo> routeList = new List<BlockInfo>();

	LevelManager levelManager;

	void Start () {
		levelManager = LevelManager.instance;
	}

	public void SetBlockMap(BlockInfo[][] map){
		blockMap = map;
		rowNum = map.Length;
		// The column count comes from the first row. The nodes are allocated only on the first
		// call; later calls reuse them and only reset their search state.
		colNum = map[0].Length;

		if (nodes == null) {
			nodes = new Node[rowNum][];
			for (int row = 0; row < rowNum; row++) {
				nodes [row] = new Node[map[row].Length];
				for (int col = 0; col < colNum; col++) {
					nodes [row] [col] = new Node (row, col);
				}
			}
		} else {
			InitNodes ();
		}
	}

	public BlockInfo GetStoppableBlock(BlockInfo to){
		if (to == null) {
			return null;
		}
		BlockCell cell = GetStoppableBlock (to.cell);
		if (cell != null) {
			return blockMap [cell.row] [cell.col];
		}
		return null;
	}

	/// <summary>
	/// Follows cells flagged isS sideways until it reaches one without the flag. It moves right
	/// when isDirectL is set, and left otherwise. If the needed move is blocked, it returns null.
	/// For example, an isS target without isDirectL whose left neighbour is plain resolves to that
	/// left neighbour.
	/// </summary>
	private BlockCell GetStoppableBlock(BlockCell to){
		BlockInfo info = blockMap [to.row] [to.col];
		if (info.isS) {
			BlockCell ret;
			if (info.isDirectL) { // know direction(L)
				if (info.canMove [BlockInfo.SIDE_R]) { // can move(R)
					ret = GetStoppableBlock (blockMap [to.row] [to.col + 1].cell);
				} else {
					ret = null; // false
				}
			} else { // not know direction
				if (info.canMove [BlockInfo.SIDE_L]) { // can move(L)
					ret = GetStoppableBlock (blockMap [to.row] [to.col - 1].cell);
				} else {
					ret = null; // false
				}
			}
			return ret;
		}
		return to;
	}

	public static BlockInfo CheckTrySlope(List<BlockInfo> route, BlockInfo fromBlock, BlockInfo toBlock){

		BlockInfo left = null;
		BlockInfo right = null;

		// With an empty route, the only candidate is the target itself, and only when it is isS
		// and sits directly left or right of fromBlock.
		if (route.Count == 0) {
			if (toBlock.isS) {
				if (LevelManager.IsSideBlock (fromBlock, toBlock, BlockInfo.SIDE_L)) {
					left = toBlock;
				} else if (LevelManager.IsSideBlock (fromBlock, toBlock, BlockInfo.SIDE_R)) {
					right = toBlock;
				}
			}
		} else {
			if (!route.Contains (toBlock)) {
				BlockInfo sideBlock = null;
				// Otherwise the candidate is the isS side neighbour of the route's last block, on
				// the side the target's column lies toward.
				BlockInfo uBlock = route [route.Count - 1];
				if (toBlock.cell.col < uBlock.cell.col) {
					sideBlock = LevelManager.GetSideBlockInfo (uBlock, BlockInfo.SIDE_L);
					if (sideBlock != null) {
						if (sideBlock.isS) {
							left = sideBlock;
						}
					}
				} else if (toBlock.cell.col > uBlock.cell.col) {
					sideBlock = LevelManager.GetSideBlockInfo (uBlock, BlockInfo.SIDE_R);
					if (sideBlock != null) {
						if (sideBlock.isS) {
							right = sideBlock;
						}
					}
				}
			}
		}

		if (left != null) {
			// A left candidate is accepted only when its right edge's ground height equals
			// fromBlock's left edge height; the right side mirrors this.
			if (left.groundPosition.right.y == fromBlock.groundPosition.left.y) {
				return left;
			}
		}

		if (right != null) {
			if (right.groundPosition.left.y == fromBlock.groundPosition.right.y) {
				return right;
			}
		}

		return null;
	}

	public IEnumerator FindRoute(BlockCell from, BlockCell to, UnityAction<List<BlockInfo>> callback){

		// A second call while a search is running ends without invoking its callback.
		if (isFinding) {
			yield break;
		}
		isFinding = true;

		InitNodes ();
		routeList.Clear ();
		// If no stoppable cell exists, the callback still fires with an empty list.
		BlockCell stopCell = GetStoppableBlock(to);
		if (stopCell != null) {

			toNode = nodes [stopCell.row][stopCell.col];
			toNode.isTo = true;
			Node fromNode = nodes [from.row] [from.col];
			fromNode.isFrom = true;
			fromNode.gs = 0;
			fromNode.fs = fromNode.gs + fromNode.hs;
			openList.Add (fromNode);

			FindNext ();

			Node node = nodes [toNode.cell.row] [toNode.cell.col];
			// The walk stops at the start node, whose prevNode is null, so the start is left out
			// of the route. An unreachable target also gives an empty list.
			while (node.prevNode != null) {
				routeList.Insert (0, blockMap [node.cell.row] [node.cell.col]);
				node = node.prevNode;
			}
		}

		// Yields once before the callback. The callback receives the shared routeList, which the
		// next search clears.
		yield return new WaitForSeconds (0f);

		isFinding = false;

		callback.Invoke (routeList);
	}

	void FindNext(){

		int minScore = int.MaxValue;
		int idx = -1;
		Node uNode = null;

		// Linear scan for the lowest fs; on a tie, the earlier entry wins. Nodes already done are
		// skipped.
		for(int i = 0; i < openList.Count; i++){
			Node node = openList [i];
			if (node.done) {
				continue;
			}
			if (node.fs < minScore) {
				minScore = node.fs;
				idx = i;
				uNode = node;
			}
		}

		if (uNode == null) {
			return;
		}

		openList.RemoveAt (idx);

		uNode.done = true;
		// The search stops as soon as the target is taken from the open list, because its path can
		// no longer improve.
		if (uNode.isTo) {
			return;
		}

		Node sideNode = null;
		BlockInfo info = blockMap [uNode.cell.row] [uNode.cell.col];
		// The four indices match the canMove sides. Neighbour cells occupied by a character are
		// treated as impassable.
		for(int i = 0; i < 4; i++){
			if (info.canMove [i]) {
				BlockInfo sideInfo = LevelManager.GetSideBlockInfo (info, i);
				if (!levelManager.ExistCharacter (sideInfo)) {
					sideNode = nodes [sideInfo.cell.row] [sideInfo.cell.col];
					UpdateScore (uNode, sideNode);
				}
			}
		}

		// Recurses once per expanded node, and ends when the open list holds no pending nodes or
		// the target is reached.
		FindNext ();
	}

	void InitNodes(){
		for (int row = 0; row < nodes.Length; row++) {
			for (int col = 0; col < nodes [row].Length; col++) {
				nodes [row] [col].Init ();
			}
		}
	}

	void UpdateScore(Node uNode, Node sideNode){

		// Goal blocks other than the target itself are never entered.
		if (!sideNode.isTo && blockMap [sideNode.cell.row] [sideNode.cell.col].isGoal) {
			return;
		}

		if (sideNode.done) {
			return;
		}

		// Every step costs 1. Because hs is fixed for each node, comparing fs is the same as
		// comparing gs. For example, a neighbour with hs 3 reached from gs 2 gets gs 3 and fs 6.
		int gs = uNode.gs + 1;

		if (sideNode.fs > gs + sideNode.hs) {

			sideNode.gs = gs;
			sideNode.fs = sideNode.gs + sideNode.hs;
			sideNode.prevNode = uNode;

			if (!openList.Contains (sideNode)) {
				openList.Add (sideNode);
			}
		}
	}

}
