/*
 * Reads a level's XML from Resources into a four-level BlockInfo array plus character, item and
 * warp-pair descriptors, then instantiates blocks, items, player, enemies and an optional tutorial
 * from them. LoadLevelData must run first: it fills the private descriptor lists and
 * LevelManager's static panelRowCount and panelColCount, which every creation method reads.
 * GenerateLevel builds everything once, while RefreshLevel rebuilds only the block map, enemies
 * and items against the existing panel containers.
 */
using System.Collections.Generic;
using UnityEngine;
using PopupPuzzle;


public class LevelGenerator : MonoBehaviour 
{
	private LevelManager levelManager;

	// Level Creating
	private GameCharacterInfo playerInfo;
	private List<GameCharacterInfo> enemyInfoList = new List<GameCharacterInfo>();
	private List<ItemInfo> itemInfoList = new List<ItemInfo>();
	private Dictionary<int, ItemInfo[]> warpPoints = new Dictionary<int, ItemInfo[]>();


	/// <summary>
	/// blockInfos is indexed [container][child row][cell][comma value], following the XML nesting
	/// PanelContainer, then its child nodes, then their child nodes, then the comma-split text.
	/// </summary>
	public void LoadLevelData( LevelInfo levelInfo, out List<ItemMenuData> itemMuneList, out BlockInfo[][][][] blockInfos )
	{
		levelManager = LevelManager.instance;

		// For example, a group that prints as Easy with localLevelNo 3 loads "Levels/Easy_3".
		string resourseName = "Levels/" + levelInfo.levelGroup.ToString () + "_" + levelInfo.localLevelNo;
		// The loaded asset is cloned, and the clone is destroyed once its text has been parsed.
		TextAsset xmlAsset = Instantiate (Resources.Load( resourseName )) as TextAsset;
		
		// XmlDataの読み込み
		System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
		doc.LoadXml(xmlAsset.text);
		Destroy(xmlAsset);

		// 目標歩数のセット
		System.Xml.XmlNodeList scoreNodeList = doc.GetElementsByTagName("LevelScore");
		// Only the first LevelScore element counts; without one, baseSteps keeps its existing
		// value.
		if(scoreNodeList.Count > 0)
		{
			System.Xml.XmlNode scoreNode = scoreNodeList[0];
			levelInfo.baseSteps = int.Parse( scoreNode.Attributes["baseSteps"].InnerText.Trim() );
		}

		// アイテムのセット
		itemMuneList = new List<ItemMenuData>();
		System.Xml.XmlNodeList itemNodeList = doc.GetElementsByTagName("Item");
		int type;
		int num;
		for(int i=0; i<itemNodeList.Count; i++)
		{
			// Unknown item types are skipped, while a num that is not an integer makes int.Parse
			// throw.
			type = ItemInfo.GetType( itemNodeList[i].Attributes["type"].InnerText.Trim() );
			if(type == ItemType.NONE)
				continue;

			num = int.Parse( itemNodeList[i].Attributes["num"].InnerText.Trim() );
			itemMuneList.Add (new ItemMenuData (type, num));
		}

		// パネルとキャラクターのセット
		string[] values;
		string cellData, paramData;
		CharacterType characterType;
		GameCharacterInfo gameCharacterInfo;
		int itemType;
		ItemInfo itemInfo;
		int idxS, idxE;
		BlockInfo blockInfo;
		System.Xml.XmlNodeList containerNodeList = doc.GetElementsByTagName("PanelContainer");
		blockInfos = new BlockInfo[containerNodeList.Count][][][];
		for(int z=0; z<containerNodeList.Count; z++)
		{
			System.Xml.XmlNode containerNode = containerNodeList.Item(z);
			System.Xml.XmlNodeList containerRowNodeList = containerNode.ChildNodes;
			blockInfos[z] = new BlockInfo[containerRowNodeList.Count][][];
			for(int y=0; y<containerRowNodeList.Count; y++)
			{
				System.Xml.XmlNode rowNode = containerRowNodeList.Item(y);
				System.Xml.XmlNodeList cellNodeList = rowNode.ChildNodes;
				// Both counts are overwritten for every row and every cell, so the last cell
				// parsed decides them and all cells are expected to have the same size.
				LevelManager.panelRowCount = cellNodeList.Count;
				blockInfos[z][y] = new BlockInfo[LevelManager.panelRowCount][];
				for(int x=0; x<LevelManager.panelRowCount; x++)
				{
					System.Xml.XmlNode cellNode = cellNodeList.Item(x);
					values = cellNode.InnerText.Split(',');
					LevelManager.panelColCount = values.Length;
					blockInfos[z][y][x] = new BlockInfo[LevelManager.panelColCount];
					for(int w=0; w<LevelManager.panelColCount; w++)
					{
						// パラメータのパース
						cellData = values[w].Trim();
						// Reset for each value so the start and goal flags reflect only this
						// value's tokens.
						gameCharacterInfo = null;
						itemInfo = null;
						// A value such as "1[X:Y]" yields the tokens X and Y, and the block keeps
						// the text "1". Each token is tried first as a character and then as an
						// item. A '[' with no ']' after it makes Substring throw.
						idxS = cellData.IndexOf("[");
						if(idxS >= 0){
							idxE = cellData.IndexOf("]");
							paramData = cellData.Substring(idxS + 1, idxE - idxS - 1);
							
							string[] paramValues = paramData.Split(':');
							foreach (string param in paramValues) 
							{
								string paramType = param.Trim();

								// Characterのセット
								characterType = GameCharacterInfo.GetType( paramType );
								if( characterType != CharacterType.None ){
									gameCharacterInfo = new GameCharacterInfo(characterType, z, y, x, w);
									// A later Player token replaces the earlier one.
									if(characterType == CharacterType.Player){
										playerInfo = gameCharacterInfo;
									}
									else{
										enemyInfoList.Add (gameCharacterInfo);
									}
								}
								else{
									// Itemのセット
									itemType = ItemInfo.GetType( paramType );
									if( itemType != ItemType.NONE ){
										itemInfo = new ItemInfo(paramType, z, y, x, w);
										itemInfoList.Add (itemInfo);
										// Warp points are paired by id. The first occurrence fills
										// slot 0 and any later occurrence overwrites slot 1.
										if(itemInfo.type == ItemType.WARP_POINT){
											if(warpPoints.ContainsKey(itemInfo.id)){
												warpPoints[itemInfo.id][1] = itemInfo;
											}else{
												warpPoints.Add (itemInfo.id, new ItemInfo[]{itemInfo, null});
											}
										}
									}
								}
							}
							
							cellData = cellData.Substring(0, idxS);
						}
						
						// BlockInfoのセット
						blockInfo = new BlockInfo (cellData, z, y, x, w);
						// The flags come from the last character and the last item token in this
						// value.
						if(gameCharacterInfo != null && gameCharacterInfo.type == CharacterType.Player)
							blockInfo.isStart = true;
						if(itemInfo != null && itemInfo.type == ItemType.GOAL)
							blockInfo.isGoal = true;
						
						blockInfos[z][y][x][w] = blockInfo;
					}
				}
			}
		}
	}
	
	// レベルの生成
	public void GenerateLevel( LevelInfo levelInfo, LevelConfig levelConfig, Tutorial tutorialPrefab,
	                          BlockInfo[][][][] blockInfos, out Block[][][][] blocks, out BlockInfo[][] blockMap,
	                          out List<BlockPanelContainer> panelContainerList,
	                          out Player player, out List<Enemy> enemies, out Tutorial tutorial)
	{
		levelManager = LevelManager.instance;

		// Blocksの生成
		blocks = CreateLevel (levelConfig, blockInfos, out panelContainerList);
		
		// Block情報を格納したマップを作成(リセット時に使用)
		blockMap = CreateBlockMap (blockInfos, panelContainerList);
		
		// Item配置
		CreateItems ();
		
		// Player生成
		CreatePlayer (out player);
		
		// Enemy生成
		CreateEnemies (out enemies);
		
		// Tutorial生成
		CreateTutorial(tutorialPrefab, out tutorial);
	}

	/// <summary>
	/// Player and tutorial are not recreated here, and the existing panel containers are reused.
	/// </summary>
	public void RefreshLevel( BlockInfo[][][][] blockInfos, List<BlockPanelContainer> panelContainerList,
	                         out BlockInfo[][] blockMap, out List<Enemy> enemies )
	{
		// Block情報を格納したマップを作成
		blockMap = CreateBlockMap (blockInfos, panelContainerList);
		
		// Enemy生成
		CreateEnemies (out enemies);

		// Item配置
		CreateItems ();
	}

	private Block[][][][] CreateLevel( LevelConfig levelConfig, BlockInfo[][][][] blockInfos,
	                                  out List<BlockPanelContainer> panelContainerList)
	{
		GameObject container;
		Block[][][][] blocks = new Block[blockInfos.Length][][][];
		float scaleZ = LevelManager.scale;
		int panelContainCount = blockInfos.Length;
		// Centers all containers on the origin: with 5 columns, 2 containers and scale 1, the
		// offset is -5, and the containers sit at local x 0 and 5.
		float panelOffsetX = -((float)LevelManager.panelColCount * panelContainCount * scaleZ) / 2f;
		transform.position = new Vector3 (panelOffsetX, 0f, 0f);
		panelContainerList = new List<BlockPanelContainer>();
		for(int z=0; z<blockInfos.Length; z++)
		{
			container = new GameObject ("PanelContainer_" + z);
			container.transform.SetParent (this.transform);
			container.transform.localPosition = new Vector3 (z * LevelManager.panelColCount * scaleZ, 0f, 0f);
			BlockPanelContainer panelContainer = container.AddComponent<BlockPanelContainer> ();
			panelContainer.CreateContainer (levelConfig, z, levelManager.panelButtonPrefab, blockInfos[z], out blocks[z]);
			// Every container starts locked.
			panelContainer.SetLocked (true);
			panelContainerList.Add (panelContainer);
		}
		
		return blocks;
	}
	
	public void CreateEnemies( out List<Enemy> enemies )
	{
		enemies = new List<Enemy> ();
		GameCharacter character;
		BlockInfo blockInfo;
		for(int i=0; i<enemyInfoList.Count; i++)
		{
			// Enemies whose prefab yields no character are skipped. The rest are positioned but
			// left inactive.
			character = GameCharacter.NewInstance( levelManager.GetCharacterPrefab( enemyInfoList[i].type ) );
			if( character != null ){
				blockInfo = LevelManager.GetBlockInfo (enemyInfoList[i]);
				Enemy enemy = character.gameObject.GetComponent<Enemy> ();
				enemy.SetPosition (blockInfo);
				enemy.gameObject.SetActive (false);
				enemies.Add (enemy);
			}
		}
	}

	public void CreatePlayer( out Player player )
	{
		player = null;
		// Relies on playerInfo having been set by a Player token during LoadLevelData.
		BlockInfo blockInfo = LevelManager.GetBlockInfo (playerInfo);
		GameCharacter character = GameCharacter.NewInstance( levelManager.GetCharacterPrefab( playerInfo.type ) );
		player = character.gameObject.GetComponent<Player> ();
		player.SetPosition (blockInfo);
		player.gameObject.SetActive (false);
	}

	/// <summary>
	/// Items are placed on their blocks but left inactive, and then warp points are linked.
	/// </summary>
	public void CreateItems()
	{
		Item item;
		for(int i=0; i<itemInfoList.Count; i++)
		{
			item = Item.NewInstance( levelManager.GetItemPrefab( itemInfoList[i].type ) );
			if( item != null ){
				item.Deploy (LevelManager.GetBlock (itemInfoList[i]));
				item.gameObject.SetActive (false);
			}
		}

		// ワープポイントのリンク設定
		WarpPoint wp1, wp2;
		// Each pair is linked both ways and then both ends are refreshed.
		foreach (ItemInfo[] wpi in warpPoints.Values) 
		{
			wp1 = (WarpPoint)LevelManager.GetBlock(wpi[0]).blockInfo.GetItem (ItemType.WARP_POINT);
			wp2 = (WarpPoint)LevelManager.GetBlock(wpi[1]).blockInfo.GetItem (ItemType.WARP_POINT);
			wp1.linkPoint = wp2;
			wp2.linkPoint = wp1;
			wp1.Refresh ();
			wp2.Refresh ();
		}
	}
	
	/// <summary>
	/// Flattens the containers side by side into rows × (containers × columns), reading only each
	/// container's first child row. With 5 columns, container 1's value 3 lands in column 8.
	/// </summary>
	private BlockInfo[][] CreateBlockMap( BlockInfo[][][][] blockInfos, List<BlockPanelContainer> panelContainerList)
	{
		BlockInfo[][] blockMap = new BlockInfo[LevelManager.panelRowCount][];
		for(int y=0; y<LevelManager.panelRowCount; y++)
		{
			blockMap[y] = new BlockInfo[panelContainerList.Count * LevelManager.panelColCount];
		}
		for(int z=0; z<panelContainerList.Count; z++)
		{
			for(int y=0; y<LevelManager.panelRowCount; y++)
			{
				for(int x=0; x<LevelManager.panelColCount; x++)
				{
					blockMap[y][z*LevelManager.panelColCount+x] = blockInfos[z][0][y][x];
				}
			}
		}
		return blockMap;
	}
	
	// Tutorialの生成
	public void CreateTutorial( Tutorial prefab, out Tutorial tutorial )
	{
		// Stays null when no prefab is given.
		tutorial = null;
		if (prefab != null) {
			GameObject instance = Instantiate (prefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
			tutorial = instance.GetComponent<Tutorial> ();
		}
	}
}
