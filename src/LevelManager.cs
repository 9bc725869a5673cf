/*
 * Runs one puzzle level as a scene-wide singleton. Awake asks the level generator for each
 * container's panel data, then builds the blocks, the merged block map, the panel containers, the
 * player, the enemies and any tutorial, and links neighbours inside each panel; Start opens each
 * container's first panel. The level data sits in static fields, so other scripts reach blocks
 * through static helpers that turn a container, panel and local row/column position into an index
 * into the four-level arrays. blockMap is one grid of panelRowCount rows by containers ×
 * panelColCount columns, and each container's slice of it holds whichever panel is open in that
 * container. Block taps go to the route finder and come back through OnDidFindRoute to the player,
 * whose completion callbacks unlock the containers again; panel taps lock a container and step its
 * panel forward or back.
 */
using System;
using System.Collections.Generic;
using PopupPuzzle;
using UnityEngine;

/// <summary>
/// レベルの管理を行うクラス
/// </summary>
public class LevelManager : MonoBehaviour
{
    /// <summary>
    /// シングルトン
    /// </summary>
    public static LevelManager instance;

    /// <summary>
    /// ゲームの状態
    /// </summary>
    public static GameState gameState = GameState.Openning;

    /// <summary>
    /// パネルコンテナ毎の行数
    /// </summary>
    public static int panelRowCount = 10;

    /// <summary>
    /// パネルコンテナ毎の列数
    /// </summary>
    public static int panelColCount = 10;

    /// <summary>
    /// デバッグ用
    /// マスの大きさ
    /// </summary>
    public static float scale = 1;

    /// <summary>
    /// パネルコンテナ毎の間隔
    /// </summary>
    public static float panelMargin = 3f * scale;
    
    /// <summary>
    /// パネルコンテナ毎の行列データ
    /// </summary>
    private static BlockInfo[][][][] blockInfos;

    /// <summary>
    /// バリアアイテムリスト
    /// </summary>
    private List<ItemMenuData> itemMenuList;

    /// <summary>
    /// 現在タップで選択しているブロック
    /// </summary>
    private Block selectedBlock;

    /// <summary>
    /// 目的地が変更されてルート検索を再開したか
    /// </summary>
    private bool isRetryFindingRoute;

    /// <summary>
    /// プレイヤーが進むルートリスト
    /// </summary>
    private List<BlockInfo> playerRouteList;

    /// <summary>
    /// 道作成アイテムのドラッグ処理用チェックマップ
    /// </summary>
    private bool[][] dragCheckMap;

    /// <summary>
    /// すべてのブロック
    /// </summary>
    private static Block[][][][] blocks;

    /// <summary>
    /// 全体の道マップ
    /// </summary>
    private static BlockInfo[][] blockMap;

    /// <summary>
    /// すべてのパネルコンテナ
    /// </summary>
    private static List<BlockPanelContainer> panelContainerList;

    /// <summary>
    /// パネルコンテナの数
    /// </summary>
    public static int panelContainerCount
    {
        // panelContainerList is filled only by GenerateLevel in Awake, so reading this earlier
        // dereferences null. After OnDestroy the list is cleared but kept, so the count reads 0.
        get { return panelContainerList.Count; }
    }

    /// <summary>
    /// パネル全体サイズ
    /// </summary>
    public static Vector2 panelSize
    {
        get
        {
            // The margin is added to the height only. With the defaults (10 rows, 10 columns,
            // margin 3, scale 1), one panel measures 10 wide by 13 tall. panelMargin is a static
            // initializer computed once from the scale value at that time, and the sum is
            // multiplied by scale again here.
            return (Vector2.right * panelColCount + Vector2.up * (panelRowCount + panelMargin)) * scale;
        }
    }

    /// <summary>
    /// カードサイズ
    /// </summary>
    public static Vector2 cardSize
    {
        get
        {
            // The card is one panel wide per container and one panel tall. For example, three
            // containers with the defaults give 30 by 13.
            return Vector2.right * panelSize.x * panelContainerCount +
                   Vector2.up * panelSize.y;
        }
    }

    /// <summary>
    /// プレイヤーキャラ
    /// </summary>
    [HideInInspector]
    public Player player;
    
    /// <summary>
    /// 敵キャラリスト
    /// </summary>
    [HideInInspector]
    public List<Enemy> enemies;

    /// <summary>
    /// チュートリアル実行クラス
    /// </summary>
    [HideInInspector]
    public Tutorial tutorial;

    /// <summary>
    /// パネルボタンテンプレート
    /// </summary>
    public PanelButton panelButtonPrefab;
    
    /// <summary>
    /// 紙風船ゴールアニメーション
    /// </summary>
    public Kusudama kusudama;

    /// <summary>
    /// 右足ブロック用メッシュ
    /// </summary>
    public Mesh blockRCollider;

    /// <summary>
    /// 左足ブロック用メッシュ
    /// </summary>
    public Mesh blockLCollider;

    /// <summary>
    /// キャラテンプレート
    /// </summary>
    public GameCharacter[] characterPrefabs;

    /// <summary>
    /// アイテムテンプレート
    /// </summary>
    public Item[] itemPrefabs;

    /// <summary>
    /// レベル設定用マネージャー
    /// </summary>
    private LevelConfig levelConfig;

    /// <summary>
    /// 動作確認用のCanvasマネージャー
    /// </summary>
    private UILevel ui;

    /// <summary>
    /// レベルのマップを自動生成するマネージャー
    /// </summary>
    private LevelGenerator levelGenerator;

    /// <summary>
    /// ルート作成スクリプト
    /// </summary>
    private RouteFinder routeFinder;

    /// <summary>
    /// カメラ制御用スクリプト
    /// </summary>
    private CameraController cameraController;

    /// <summary>
    /// ブロック紙風船の開閉時間
    /// </summary>
    public float animDuration = 3.0f;

    /// <summary>
    /// ブロック紙風船の開閉アニメーションカーブ
    /// </summary>
    public AnimationCurve animCurve = AnimationCurve.Linear(0, 0, 1, 1);
    
    /// <summary>
    /// 初期化
    /// </summary>
    private void Awake()
    {
        // APPからの起動でない場合は起動シーンに戻す
        if (AppManager.instance == null)
        {
            // The scene is loaded by name. Returning here skips all setup, so instance and the
            // static level data are not set by this object.
            UnityEngine.Application.LoadLevel("Main");
            return;
        }
        
        // 初期化
        instance = this;
        // GameObject.Find returns null when no object has that name, so the objects "UI",
        // "LevelGenerator" and "RouteFinder" and the main camera must be in the scene with these
        // components, or this line throws.
        ui = GameObject.Find("UI").GetComponent<UILevel>();
        levelGenerator = GameObject.Find("LevelGenerator").GetComponent<LevelGenerator>();
        routeFinder = GameObject.Find("RouteFinder").GetComponent<RouteFinder>();
        cameraController = Camera.main.GetComponent<CameraController>();
        // gameState is static and outlives the scene. Resetting it here keeps a previous level's
        // GameClear or Pause state from leaking into this one, and OnDestroy later reads it to
        // decide whether to count a play.
        gameState = GameState.Openning;
        levelConfig = AppManager.instance.GetCurrentLevelConfig();
        // The order below matters. LoadLevelData fills itemMenuList and blockInfos, and the item
        // menu is built from that list. GenerateLevel then needs blockInfos to create the blocks,
        // blockMap, containers and characters, and SetMoveInfo can only link neighbours once
        // blockInfos exists.
        var tutorialPref = AppManager.instance.GetCurrentTutorialPrefab();

        // 仕掛けの行列データを生成
        levelGenerator.LoadLevelData(AppManager.currentLevel, out itemMenuList, out blockInfos);

        // 使用可能アイテムを表示
        ui.controls.itemMenuPanel.CreateItemMenu(itemMenuList);

        // モデルデータ設置
        levelGenerator.GenerateLevel(
            AppManager.currentLevel, levelConfig, tutorialPref, 
            blockInfos, out blocks, out blockMap, 
            out panelContainerList, 
            out player, out enemies, out tutorial);

        // ブロック毎の移動情報の作成
        SetMoveInfo();

        // チュートリアル用管理クラスの設定
        if (tutorial != null)
        {
            // The UI gets a tutorial only when the generator created one for this level.
            ui.tutorial = tutorial;
        }
    }

    /// <summary>
    /// 起動
    /// </summary>
    private void Start()
    {
        // チェックマップの初期化
        dragCheckMap = new bool[panelRowCount][];
        // The check map has the same shape as blockMap: panelRowCount rows of panelColCount ×
        // container count columns. It is indexed by a BlockInfo's merged cell. It is sized here
        // and not in Awake's field setup because panelContainerList exists only after
        // GenerateLevel.
        for (int row = 0; row < dragCheckMap.Length; row++)
        {
            // With three containers of 10 columns, each row holds 30 flags.
            dragCheckMap[row] = new bool[panelColCount * panelContainerList.Count];
        }
        
        // ルート生成スクリプトの初期化
        routeFinder.SetBlockMap(blockMap);
        
        // パネルコンテナの初期化
        for (int i = 0; i < panelContainerList.Count; i++)
        {
            // The route finder already holds blockMap at this point. Each container then opens its
            // first panel in list order.
            var panelContainer = panelContainerList[i];
            panelContainer.OpenFirstPanel();
        }
    }

    /// <summary>
    /// 消去時に呼び出し
    /// </summary>
    private void OnDestroy()
    {
        // ロード中以外の消去のみプレイ回数をカウント
        if (gameState != GameState.GameClear &&
            gameState != GameState.Openning &&
            ui.playingTime > 10f && player.steps > 5)
        {
            // A play is counted only if the level was neither cleared nor still in its opening,
            // more than 10 seconds were played, and the player took more than 5 steps. This check
            // reads ui and player, so both must have been set in Awake.
            SettingsManager.UpdatePlayNums(AppManager.currentLevel);
        }
        
        // ブロック情報の消去
        if (blockInfos != null)
        {
            // Every BlockInfo reference is nulled in container, panel, row, column order, and then
            // the array is dropped. Because the field is static, it would otherwise keep this
            // level's data alive after the scene is gone.
            for (int c = 0; c < blockInfos.Length; c++)
            {
                for (int p = 0; p < blockInfos[c].Length; p++)
                {
                    for (int r = 0; r < blockInfos[c][p].Length; r++)
                    {
                        for (int l = 0; l < blockInfos[c][p][r].Length; l++)
                        {
                            blockInfos[c][p][r][l] = null;
                        }
                    }
                }
            }
            blockInfos = null;
        }
        
        // ブロックマップの消去
        if (blockMap != null)
        {
            // UpdateBlockMap fills blockMap slots from blockInfos, so this only drops references
            // to the same objects.
            for (int r = 0; r < blockMap.Length; r++)
            {
                for (int l = 0; l < blockMap[r].Length; l++)
                {
                    blockMap[r][l] = null;
                }
            }
            blockMap = null;
        }

        // ブロックの消去
        if (blocks != null)
        {
            for (int c = 0; c < blocks.Length; c++)
            {
                for (int p = 0; p < blocks[c].Length; p++)
                {
                    for (int r = 0; r < blocks[c][p].Length; r++)
                    {
                        for (int l = 0; l < blocks[c][p][r].Length; l++)
                        {
                            // Unity defers Destroy to the end of the current frame, so the objects
                            // still exist while the rest of this method runs.
                            Destroy(blocks[c][p][r][l]);
                        }
                    }
                }
            }
            blocks = null;
        }

        // パネルコンテナを消去
        if (panelContainerList != null)
        {
            for (int i = 0; i < panelContainerList.Count; i++)
            {
                Destroy(panelContainerList[i]);
            }
            // Clear keeps the static list object, so later reads of panelContainerCount give 0
            // instead of failing.
            panelContainerList.Clear();
        }

        // チュートリアルを消去
        if (tutorial != null)
        {
            Destroy(tutorial);
        }

        // シングルトンを消去
        instance = null;
    }

    /// <summary>
    /// パネルが開いているか
    /// </summary>
    /// <param name="blockPos">マップの位置</param>
    /// <returns>true:開いている</returns>
    public static bool IsPanelOpened(BlockPosition blockPos)
    {
        // Returns true only when the given panel is the one currently open in its container.
        // containerId must be a valid list index.
        var panelContainer = panelContainerList[blockPos.containerId];
        return panelContainer.currentPanelId == blockPos.panelId;
    }

    /// <summary>
    /// パネルコンテナを取得
    /// </summary>
    /// <param name="containerId">パネルコンテナのid</param>
    /// <returns>パネルコンテナ</returns>
    public static BlockPanelContainer GetPanelContainer(int containerId)
    {
        // Indexes the list directly, so an id outside 0 to count−1 throws.
        return panelContainerList[containerId];
    }

    /// <summary>
    /// パネルコンテナを取得
    /// </summary>
    /// <param name="blockPos">マップ上の位置</param>
    /// <returns>パネルコンテナ</returns>
    public static BlockPanelContainer GetPanelContainer(BlockPosition blockPos)
    {
        // Same lookup as above, taking the container id from a map position.
        return panelContainerList[blockPos.containerId];
    }

    /// <summary>
    /// パネルを取得
    /// </summary>
    /// <param name="blockPos">マップ上の位置</param>
    /// <returns>パネル</returns>
    public static BlockPanel GetPanel(BlockPosition blockPos)
    {
        var panelContainer = panelContainerList[blockPos.containerId];
        // The container resolves panelId to its panel.
        return panelContainer.GetPanel(blockPos.panelId);
    }

    /// <summary>
    /// ブロックを取得
    /// </summary>
    /// <param name="blockPos">マップ上の位置</param>
    /// <returns>ブロック</returns>
    public static Block GetBlock(BlockPosition blockPos)
    {
        if (blockPos == null) return null;
        // The four indexes are container, panel, local row and local column. This uses localCell,
        // not the merged cell that blockMap uses. BlockInfo values are passed in here too, so a
        // null info gives null.
        return blocks[blockPos.containerId][blockPos.panelId][blockPos.localCell.row][blockPos.localCell.col];
    }

    /// <summary>
    /// ブロック情報を取得
    /// </summary>
    /// <param name="blockPos">マップ上の位置</param>
    /// <returns>ブロック情報</returns>
    public static BlockInfo GetBlockInfo(BlockPosition blockPos)
    {
        if (blockPos == null) return null;
        // Returns the stored data for that panel even when the panel is not open in its container.
        return blockInfos[blockPos.containerId][blockPos.panelId][blockPos.localCell.row][blockPos.localCell.col];
    }

    /// <summary>
    /// 隣接するブロックを判定
    /// </summary>
    /// <param name="target">情報取得の基準ブロック情報</param>
    /// <param name="side">基準ブロック情報からみた方向</param>
    /// <returns>取得したブロック</returns>
    public static Block GetSideBlock(BlockInfo target, int side)
    {
        // A null target, or no neighbour in that direction, gives null, because GetBlock returns
        // null for a null position.
        if (target == null) return null;
        
        BlockInfo sideBlockInfo = GetSideBlockInfo(target, side);
        return GetBlock(sideBlockInfo);
    }

    /// <summary>
    /// 隣接するブロックを判定
    /// </summary>
    /// <param name="target">情報取得の基準ブロック情報</param>
    /// <param name="side">基準ブロック情報からみた方向</param>
    /// <returns>取得したブロック情報</returns>
    public static BlockInfo GetSideBlockInfo(BlockInfo target, int side)
    {
        if (target == null) return null;
        
        // There are two neighbour rules. If target's panel is the open one in its container,
        // neighbours come from blockMap by merged cell, so left and right can cross into the next
        // container's open panel. Otherwise the search stays inside that closed panel's own grid,
        // using localCell. Example with 10 columns and 3 containers: an open block at merged
        // column 9 has its right neighbour at merged column 10, the first column of container 1;
        // the same block in a closed panel, at local column 9, has no right neighbour.
        if (panelContainerList[target.containerId].currentPanelId == target.panelId)
        {
            int col = target.cell.col;
            if (side == BlockInfo.SIDE_L)
            {
                if (col > 0) return blockMap[target.cell.row][col - 1];
            }
            else if (side == BlockInfo.SIDE_R)
            {
                // The right edge is the full merged width, for example 30 columns with three
                // containers of 10.
                if (col + 1 < panelContainerList.Count * panelColCount) return blockMap[target.cell.row][col + 1];
            }
            else if (side == BlockInfo.SIDE_F)
            {
                // SIDE_F moves to row + 1 and SIDE_B to row − 1. Rows never cross containers, so
                // the row limit is panelRowCount in both branches.
                if (target.cell.row + 1 < panelRowCount) return blockMap[target.cell.row + 1][col];
            }
            else if (side == BlockInfo.SIDE_B)
            {
                if (target.cell.row > 0) return blockMap[target.cell.row - 1][col];
            }
        }
        else
        {
            int col = target.localCell.col;
            if (side == BlockInfo.SIDE_L)
            {
                if (col > 0) return blockInfos[target.containerId][target.panelId][target.localCell.row][col - 1];
            }
            else if (side == BlockInfo.SIDE_R)
            {
                if (col + 1 < panelColCount) return blockInfos[target.containerId][target.panelId][target.localCell.row][col + 1];
            }
            else if (side == BlockInfo.SIDE_F)
            {
                if (target.localCell.row + 1 < panelRowCount) return blockInfos[target.containerId][target.panelId][target.localCell.row + 1][col];
            }
            else if (side == BlockInfo.SIDE_B)
            {
                if (target.cell.row > 0) return blockInfos[target.containerId][target.panelId][target.localCell.row - 1][col];
            }
        }

        // Reached at an edge, or when side matches none of the four side constants.
        return null;
    }

    /// <summary>
    /// 隣接するブロックかどうかを判定
    /// </summary>
    /// <param name="target">判定を行うブロック情報</param>
    /// <param name="side">判定対象のブロック情報</param>
    /// <param name="sideId">判定方向</param>
    /// <returns>true:隣接</returns>
    public static bool IsSideBlock(BlockInfo target, BlockInfo side, int sideId)
    {
        if (target == null) return false;
        if (side == null) return false;
        
        // Adjacency follows GetSideBlockInfo, so the answer depends on whether target's panel is
        // currently open.
        if (side == GetSideBlockInfo(target, sideId))
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// 隣接するブロックかどうかを判定
    /// </summary>
    /// <param name="target">判定を行うブロック情報</param>
    /// <param name="side">判定対象のブロック情報</param>
    /// <returns>true:隣接</returns>
    public static bool IsSideBlock(BlockInfo target, BlockInfo side)
    {
        if (target == null) return false;
        if (side == null) return false;
        
        // Tries left, right, forward and back in turn, and returns true on the first one that is
        // side.
        if (side == GetSideBlockInfo(target, BlockInfo.SIDE_L))
        {
            return true;
        }
        
        if (side == GetSideBlockInfo(target, BlockInfo.SIDE_R))
        {
            return true;
        }
        
        if (side == GetSideBlockInfo(target, BlockInfo.SIDE_F))
        {
            return true;
        }
        
        if (side == GetSideBlockInfo(target, BlockInfo.SIDE_B))
        {
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// パネルボタンタップ時のパネル制御
    /// </summary>
    /// <param name="panelButton">タップしたパネルボタン</param>
    public void OnTapPanel(PanelButton panelButton)
    {
        // A null button does nothing.
        if (panelButton == null) return;
        
        var panelContainer = GetPanelContainer(panelButton.containerId);
        // Taps are ignored while this container is animating, so a new open cannot start
        // mid-transition.
        if (panelContainer.isOpeningOrClosing) return;
        
        // パネルタップ時SE
        ui.effects.PlayPanelTap();

        // アイテムメニューを閉じる
        ui.controls.HideItemMenu();

        // プレイヤー操作を止める
        SetPlayerMoveEnabled(false);
        
        // パネルの開閉処理を行う
        if (panelButton.type == PanelButton.PanelType.Lower)
        {
            // Block taps were turned off above. OnClosedPanel turns them back on once no container
            // is animating, and during play OnOpenedPanel unlocks this container again. A Lower
            // button opens the next panel; any other type opens the previous one.
            panelContainer.SetLocked(true);
            panelContainer.OpenNextPanel();
        }
        else
        {
            panelContainer.SetLocked(true);
            panelContainer.OpenPreviousPanel();
        }
    }

    /// <summary>
    /// ブロックタップ時の処理
    /// </summary>
    /// <param name="block">タップしたブロック</param>
    public void OnTapBlockFloor(Block block)
    {
        ui.effects.PlayBlockTap(block.blockInfo);
        // If the player is walking, the move is cancelled and the new search starts from
        // OnCanceledPlayerMove with the tapped block as goal. If the player is idle, the search
        // starts now. In any other player state the tap only plays its effect.
        if (player.isMoving)
        {
            selectedBlock = block;
            player.CancelMove(OnCanceledPlayerMove);
        }
        else if (player.isIdle)
        {
            selectedBlock = block;
            // FindRoute runs as a coroutine between merged cells and reports its result through
            // OnDidFindRoute.
            StartCoroutine(routeFinder.FindRoute(
                player.currentBlock.cell, 
                block.blockInfo.cell,
                OnDidFindRoute));
        }
    }

    /// <summary>
    /// ルート生成完了時のイベント処理
    /// </summary>
    /// <param name="routeList">ルートのリスト</param>
    public void OnDidFindRoute(List<BlockInfo> routeList)
    {
        playerRouteList = routeList;
        // The retry flag is read and cleared together, so only the search started by
        // OnCanceledPlayerMove counts as a retry.
        bool isRetry = isRetryFindingRoute;
        isRetryFindingRoute = false;

        // An empty route stops the tap effect. A retry then tries a warp; after that, a slope
        // attempt is checked. If neither applies, the code falls through to unlocking the
        // containers at the end.
        if (routeList.Count == 0)
        {
            ui.effects.StopBlockTap();

            if (isRetry)
            {   // ルートが見つからなくてワープを試みた場合
                // ワープポイントを進んでいるかのチェック
                WarpPoint wp = player.CheckWarpPoint();
                // Only after a cancelled move is the player checked for standing on a warp point.
                if (wp != null)
                {   // ワープ
                    StartWarpPlayerWithSurprise(wp);
                    return;
                }
            }

            // ルートが見つからない時にスロープが有る場合の判定
            BlockInfo tryPoint = RouteFinder.CheckTrySlope(routeList, player.currentBlock, selectedBlock.blockInfo);
            // CheckTrySlope gets the empty route. A non-null point makes the player attempt that
            // slope with the containers locked until OnPlayerFinishedTrySlope.
            if (tryPoint != null)
            {   // 今登っているスロープを登る
                SetContainersLocked(true);
                player.StartTrySlope(tryPoint, OnPlayerFinishedTrySlope);
                return;
            }
        }
        else
        {
            // A found route keeps the containers locked until OnPlayerFinishedMove.
            SetContainersLocked(true);
            player.StartMove(playerRouteList, selectedBlock.blockInfo, OnPlayerFinishedMove);
            return;
        }

        // Reached only for an empty route with no warp and no slope to try.
        SetContainersLocked(false);
    }

    /// <summary>
    /// パネルを開く
    /// </summary>
    /// <param name="containerId">コンテナID</param>
    /// <param name="panelId">パネルID</param>
    public void OpenPanel(int containerId, int panelId)
    {
        var panelContainer = panelContainerList[containerId];
        // The container performs the open for this panel id.
        panelContainer.OpenPanel(panelId);
    }

    /// <summary>
    /// プレイヤーのワープ開始
    /// </summary>
    /// <param name="fromWp">ワープ先</param>
    public void StartWarpPlayerWithSurprise(WarpPoint fromWp)
    {
        // Containers stay locked until OnPlayerFinishedWarp. That callback is also handed to
        // ContinueWarp when OnOpenedPanel resumes a waiting warp.
        SetContainersLocked(true);
        player.StartWarpWithSurprise(fromWp, OnPlayerFinishedWarp);
    }

    /// <summary>
    /// プレイヤーのワープ終了
    /// </summary>
    public void OnPlayerFinishedWarp()
    {
        // A warp ends by stopping the tap effect and releasing the containers.
        ui.effects.StopBlockTap();
        SetContainersLocked(false);
    }

    /// <summary>
    /// プレイヤーのトライスロープ終了
    /// </summary>
    public void OnPlayerFinishedTrySlope()
    {
        // A slope attempt ends the same way as a warp.
        ui.effects.StopBlockTap();
        SetContainersLocked(false);
    }

    /// <summary>
    /// プレイヤーの移動終了
    /// </summary>
    public void OnPlayerFinishedMove()
    {
        // チュートリアル終了判定
        if (tutorial != null)
        {
            // The tutorial sees the finished move before the containers are released.
            tutorial.OnPlayerFinishedMove(player);
        }
        
        ui.effects.StopBlockTap();
        
        // If the player ends on a goal block, the containers are left locked.
        if (!player.currentBlock.isGoal)
        {
            SetContainersLocked(false);
        }
    }

    /// <summary>
    /// プレイヤーの移動がキャンセルされた
    /// </summary>
    public void OnCanceledPlayerMove()
    {
        // A new search runs only if a block was tapped. Marking it as a retry lets an empty result
        // try a warp.
        if (selectedBlock != null)
        {
            isRetryFindingRoute = true;
            StartCoroutine(routeFinder.FindRoute(
                player.currentBlock.cell,
                selectedBlock.blockInfo.cell,
                OnDidFindRoute));
        }
    }

    /// <summary>
    /// パネルは開いた直後
    /// </summary>
    /// <param name="containerId">コンテナId</param>
    /// <param name="panelId">パネルId</param>
    public void OnOpenedPanel(int containerId, int panelId)
    {
        // チュートリアル終了判定
        if (tutorial != null)
        {
            // The tutorial is told first, before the map changes.
            tutorial.OnOpenedPanel(containerId, panelId);
        }

        // パネルが開かれた時点での移動可能マップ、押すブロックのマップを更新
        this.UpdateBlockMap(containerId, panelId);
        // UpdateBlockMap has just replaced this container's slice of blockMap with the opened
        // panel's BlockInfos and relinked the container borders, so the route finder gets the map
        // again.
        routeFinder.SetBlockMap(blockMap);

        // ワープ中だった場合
        if (player.isWaitingWarp)
        {   // 移動が完了しているかどうか
            // While a warp is waiting, an open in the warp target's container ends this handler.
            // If it is the target panel, the warp continues; if not, nothing else runs: no opening
            // motion, no item menu, no unlock. Opens in other containers fall through.
            if (player.toWarpBlock != null && containerId == player.toWarpBlock.containerId)
            {
                if (panelId == player.toWarpBlock.panelId)
                {   // 移動再開時にワープの目的地が開いている
                    // プレイヤーのワープ再開
                    player.ContinueWarp(OnPlayerFinishedWarp);
                    return;
                }
                else
                {   // 移動再開時にワープの目的地が開いていない
                    return;
                }
            }
        }

        // オープニングへの切り替え
        if (!IsOpeningOrClosingPanel())
        {
            // Once no container is animating, the first time (still in Openning) plays the camera
            // opening motion, which leads to OnGameReady. The item menu is shown every time.
            if (gameState == GameState.Openning)
            {
                StartCoroutine(cameraController.OpeningMotion(OnFinitshedOpeningMotion));
            }
            ui.controls.ShowItemMenu();
        }

        // 開かれたコンテナはプレイヤーが乗っていない限りロックを解除する
        if (gameState == GameState.Playing)
        {
            // Only during play. SetContainerLocked still keeps the player's container locked.
            SetContainerLocked(containerId, false);
        }
    }

    /// <summary>
    /// パネルが閉じた直後
    /// </summary>
    /// <param name="containerId">コンテナId</param>
    /// <param name="panelId">パネルId</param>
    public void OnClosedPanel(int containerId, int panelId)
    {
        // プレイヤーが操作可能かどうか
        if (!IsOpeningOrClosingPanel())
        {
            // Block taps come back only when every container has finished, so a close that happens
            // while another container animates leaves taps off.
            SetPlayerMoveEnabled(true);
        }
    }

    /// <summary>
    /// オープニング終了
    /// </summary>
    public void OnFinitshedOpeningMotion()
    {
        // The end of the opening motion goes straight to the ready step.
        OnGameReady();
    }

    /// <summary>
    /// ゲームの準備終了
    /// </summary>
    public void OnGameReady()
    {
        // Play starts here: the containers unlock (except the player's), block taps turn on,
        // active enemies start moving, and the UI is told.
        gameState = GameState.Playing;
        SetContainersLocked(false);
        SetPlayerMoveEnabled(true);

        // 敵の自動移動開始
        for (int i = 0; i < enemies.Count; i++)
        {
            // Inactive enemies are not started.
            if (enemies[i].isActiveAndEnabled)
            {
                enemies[i].StartAutoMove();
            }
        }

        ui.OnGameReady();
    }

    /// <summary>
    /// ゲーム中断
    /// </summary>
    public void OnGamePause()
    {
        // Only the state changes here. Nothing else is stopped in this method.
        gameState = GameState.Pause;
    }

    /// <summary>
    /// ゲーム再開
    /// </summary>
    public void OnGameResume()
    {
        // Only the state changes back to Playing.
        gameState = GameState.Playing;
    }

    /// <summary>
    /// ゲームクリア
    /// </summary>
    public void OnGameClear()
    {
        gameState = GameState.GameClear;

        // Stars come from the player's step count. SetLevelScore returns whether this score is a
        // best, and the clear popup shows that.
        int stars = AppManager.currentLevel.GetStars(player.steps);
        LevelScore score = new LevelScore(player.steps, stars);
        bool isBest = SettingsManager.SetLevelScore(AppManager.currentLevel, score);

        // 次のレベルを開放する
        LevelInfo nextLevel = AppManager.instance.GetNextLevel();
        // The last level has no next level, so nothing is unlocked.
        if (nextLevel != null)
        {
            SettingsManager.UnlockLevel(nextLevel);
        }

        // クリアポップアップを表示する
        ui.OnGameClear(AppManager.currentLevel, score, isBest);

        // 敵、キャラクターのクリア後動作
        player.OnGameClear(score);
        // Each enemy gets the same score object as the player.
        for (int i = 0; i < enemies.Count; i++)
        {
            enemies[i].OnGameClear(score);
        }

        // 紙風船の開く
        kusudama.StartOpen(OnKusudamaOpened);
    }

    /// <summary>
    /// 紙風船が開ききったら
    /// </summary>
    public void OnKusudamaOpened()
    {
        // The clear panel opens only after the kusudama finishes, through the callback given in
        // OnGameClear.
        ui.OpenGameClearPanel();
    }

    /// <summary>
    /// 下向きならドラッグが可能になるブロック情報
    /// </summary>
    /// <param name="item">壁アイテム</param>
    /// <param name="side">壁側面の方向</param>
    private void ShowWallItemDraggableBlocks(Item item, int side)
    {
        // Items in use get no draggable cells.
        if (item == null) return;
        if (item.isInUse) return; // 使用中アイテム操作OFF
        
        // Walks from the item's block one cell at a time in the given direction until something
        // stops it. Every cell walked onto is marked draggable. Deployable cells are also
        // highlighted on the wall of their forward block.
        BlockInfo info = item.currentBlock.blockInfo;
        while (info != null)
        {
            info = GetSideBlockInfo(info, side);
            // The walk stops at an edge, or where the floor centre height differs from the item's
            // deploy height by more than 0.01.
            if (info == null || Mathf.Abs(info.floorPosition.center.y - item.deployPosition.y) > 0.01f)
            {   // 置いた壁面が隙間ブロックである場合
                break;
            }

            // 置いた壁面の上のブロックがある場合
            BlockInfo upper = GetSideBlockInfo(info, BlockInfo.SIDE_F);
            // The walk also stops where the forward neighbour's ground is at or below the deploy
            // height.
            if (upper != null && upper.groundPosition.center.y <= item.deployPosition.y)
            {
                break;
            }

            // Deployable cells get both flags. Other cells can be dragged over but not dropped on.
            if (info.IsItemDeployable(item))
            {
                info.isItemDraggable = true;
                info.isItemDeployable = true;
                Block unit = GetSideBlock(info, BlockInfo.SIDE_F);
                unit.HighlightWall(true, levelConfig, item);
            }
            else
            {
                info.isItemDraggable = true;
                info.isItemDeployable = false;
            }
        }
    }

    /// <summary>
    /// 下向きならドラッグが可能になるブロック情報
    /// </summary>
    /// <param name="item">床アイテム</param>
    /// <param name="targetBlock">ドラッグ可能性を検証するマス</param>
    /// <param name="checkMap">処理済みマップ</param>
    private void ShowFloorItemDraggableBlocks(Item item, Block targetBlock, bool[][] checkMap)
    {
        // This is a depth-first flood fill that starts from the item's own block. checkMap
        // prevents visiting a cell twice. Nothing is shown if the item's block is locked.
        if (item == null || targetBlock == null) return;
        if (item.currentBlock != null && item.currentBlock.blockInfo.isLocked) return; // ロック中パネルアイテム操作OFF

        BlockInfo info = targetBlock.blockInfo;
        // The visited check uses the merged cell, matching dragCheckMap's shape.
        if (checkMap[info.cell.row][info.cell.col]) return;

        // The item's own block skips the height, item and character checks.
        bool isSelf = targetBlock.Equals(item.currentBlock);
        if (!isSelf)
        {   // 他のアイテムの上だったら操作OFF
            // A cell whose ground height differs by more than 0.01 is marked visited and not
            // expanded, so the fill does not pass through it.
            if (Mathf.Abs(info.groundPosition.center.y - item.deployPosition.y) > 0.01f)
            {
                checkMap[info.cell.row][info.cell.col] = true;
                return;
            }

            // A top item that is neither stackable nor a wall item blocks the cell.
            Item topItem = info.GetTopItem();
            if (topItem != null && !topItem.isStackableItem && !topItem.isWallItem)
            {   // 置けるアイテム以外が乗っている場合は操作OFF
                checkMap[info.cell.row][info.cell.col] = true;
                return;
            }

            // The singleton is this object during play.
            if (instance.ExistCharacter(info))
            {   // キャラクターが乗っている場所は操作OFF
                checkMap[info.cell.row][info.cell.col] = true;
                return;
            }
        }

        // 置けるブロックをハイライト
        if (isSelf || info.IsItemDeployable(item))
        {
            // Only deployable cells, or the item's own cell, are highlighted. The fill still
            // spreads from any cell that passed the checks above, even if the item cannot be
            // placed there.
            targetBlock.blockInfo.isItemDraggable = true;
            targetBlock.blockInfo.isItemDeployable = true;
            targetBlock.HighlightFloor(true, levelConfig, item);
        }
        
        checkMap[info.cell.row][info.cell.col] = true;
        // Passes side values 0 to 3 to GetSideBlock. A value that matches no side constant gives
        // no neighbour.
        for (int side = 0; side < 4; side++)
        {
            var sideBlock = GetSideBlock(info, side);
            // Recursion depth grows with the size of the connected area, up to the whole map.
            if (sideBlock != null && !checkMap[sideBlock.blockInfo.cell.row][sideBlock.blockInfo.cell.col])
            {
                ShowFloorItemDraggableBlocks(item, sideBlock, checkMap);
            }
        }
    }

    /// <summary>
    /// ドラッグ可能なブロック情報を表示する
    /// </summary>
    /// <param name="item">アイテム</param>
    public void ShowItemDraggableBlocks(Item item)
    {
        // item.currentBlock must be set. Floor items reset the check map and then flood fill; wall
        // items highlight their own wall and then scan left and right.
        BlockInfo info = item.currentBlock.blockInfo;
        if (item.isFloorItem)
        {
            for (int row = 0; row < dragCheckMap.Length; row++)
            {
                for (int column = 0; column < dragCheckMap[row].Length; column++)
                {
                    dragCheckMap[row][column] = false;
                }
            }

            ShowFloorItemDraggableBlocks(item, item.currentBlock, dragCheckMap);
        }
        else if (item.isWallItem)
        {
            // The wall in front of the item's current block is highlighted before the sideways
            // scans.
            Block unit = GetSideBlock(info, BlockInfo.SIDE_F);
            unit.HighlightWall(true, levelConfig, item);

            ShowWallItemDraggableBlocks(item, BlockInfo.SIDE_L);
            ShowWallItemDraggableBlocks(item, BlockInfo.SIDE_R);
        }
    }

    /// <summary>
    /// 置けるブロック情報を表示する
    /// </summary>
    /// <param name="item">アイテム</param>
    public void ShowItemDeployableBlocks(Item item)
    {
        // Scans every cell of the merged map, not only reachable ones. Deployable cells are
        // highlighted and all others are cleared.
        for (int row = 0; row < blockMap.Length; row++)
        {
            for (int column = 0; column < blockMap[row].Length; column++)
            {
                BlockInfo info = blockMap[row][column];
                // Maps the cell's container, panel and local position to its block.
                Block unit = GetBlock(info);

                if (item.isFloorItem)
                {
                    if (info != null && info.IsItemDeployable(item))
                    {
                        unit.blockInfo.isItemDraggable = true;
                        unit.blockInfo.isItemDeployable = true;
                        unit.HighlightFloor(true, levelConfig, item);
                    }
                    else
                    {
                        unit.HighlightFloor(false, levelConfig, item);
                    }
                }
                else if (item.isWallItem)
                {
                    // For wall items, deployability is tested on the cell behind, and the flags
                    // are set on that cell. The highlight goes on the current cell's block.
                    BlockInfo backInfo = GetSideBlockInfo(blockMap[row][column], BlockInfo.SIDE_B);
                    if (backInfo != null && backInfo.IsItemDeployable(item))
                    {
                        backInfo.isItemDraggable = true;
                        backInfo.isItemDeployable = true;
                        unit.HighlightWall(true, levelConfig, item);
                    }
                    else
                    {
                        unit.HighlightWall(false, levelConfig, item);
                    }
                }

            }
        }
    }

    /// <summary>
    /// 置けるブロック情報を隠す
    /// </summary>
    public void HideItemDeployableBlocks()
    {
        // Clears both flags and both highlights on every cell, passing no item.
        for (int row = 0; row < blockMap.Length; row++)
        {
            for (int column = 0; column < blockMap[row].Length; column++)
            {
                BlockInfo info = blockMap[row][column];
                Block unit = GetBlock(info);
                // Cells with no block are skipped.
                if (unit != null)
                {
                    unit.blockInfo.isItemDraggable = false;
                    unit.blockInfo.isItemDeployable = false;
                    unit.HighlightFloor(false, levelConfig, null);
                    unit.HighlightWall(false, levelConfig, null);
                }
            }
        }
    }

    /// <summary>
    /// プレイヤーがいるかどうかを判定する
    /// </summary>
    /// <param name="target">対象のブロック情報</param>
    /// <returns>true:いるブロック</returns>
    public bool ExistPlayer(BlockInfo target)
    {
        // An idle player occupies its current block. A player that is not idle occupies its next
        // block, so a moving player blocks where it is heading and not where it is.
        if (player.isIdle)
        {   // 移動中でない時は今いるブロック
            if (player.currentBlock.Equals(target))
            {
                return true;
            }
        }
        else
        {   // 移動中は向かっているブロック
            if (player.nextBlock != null && player.nextBlock.Equals(target))
            {
                return true;
            }
        }

        return false;
    }
    
    /// <summary>
    /// 敵がいるかどうかを判定する
    /// </summary>
    /// <param name="target">対象のブロック情報</param>
    /// <returns>true:いるブロック</returns>
    public bool ExistEnemy(BlockInfo target)
    {
        // Each enemy follows the same current-or-next rule, and the first match returns true.
        for (int i = 0; i < enemies.Count; i++)
        {
            if (enemies[i].isIdle)
            {   // 移動中でない時は今いるブロック
                if (enemies[i].currentBlock.Equals(target))
                {
                    return true;
                }
            }
            else
            {   // 移動中は向かっているブロック
                if (enemies[i].nextBlock != null && enemies[i].nextBlock.Equals(target))
                {
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// 自分以外の敵がいるかどうか
    /// </summary>
    /// <param name="target">対象のブロック情報</param>
    /// <param name="me">自分</param>
    /// <returns>true:いるブロック</returns>
    public bool ExistOtherEnemy(BlockInfo target, Enemy me)
    {
        for (int i = 0; i < enemies.Count; i++)
        {
            // The enemy asking is skipped by reference.
            if (enemies[i] != me)
            {
                if (enemies[i].isIdle)
                {
                    if (enemies[i].currentBlock.Equals(target))
                    {
                        return true;
                    }
                }
                else
                {
                    if (enemies[i].nextBlock != null && enemies[i].nextBlock.Equals(target))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// キャラクターがいるかどうかを判定する
    /// </summary>
    /// <param name="target">対象のブロック情報</param>
    /// <returns>true:いるブロック</returns>
    public bool ExistCharacter(BlockInfo target)
    {
        // The player is checked before the enemies.
        if (ExistPlayer(target)) return true;
        if (ExistEnemy(target)) return true;
        return false;
    }

    /// <summary>
    /// ブロックの移動情報を更新
    /// 横方向へ行き来する可能性があるため一緒に更新する
    /// </summary>
    /// <param name="target">対象のブロック情報</param>
    /// <param name="left">左側の更新フラグ</param>
    /// <param name="right">右側の更新フラグ</param>
    /// <param name="forward">前方の更新フラグ</param>
    /// <param name="back">後方の更新フラグ</param>
    public static void UpdateMoveInfo(BlockInfo target, bool left, bool right, bool forward, bool back)
    {
        // Does nothing for a null target. Otherwise it runs UpdateAllSide on the target, then on
        // each neighbour whose flag is set. Neighbours are found with GetSideBlockInfo, so the
        // open-or-closed panel rule decides which cells are refreshed.
        if (target == null) return;

        // 対象ブロックからみた方向
        target.UpdateAllSide();
        BlockInfo update;
        
        if (left)
        {
            update = GetSideBlockInfo(target, BlockInfo.SIDE_L);
            if (update != null)
            {
                update.UpdateAllSide();
            }
        }
        if (right)
        {
            update = GetSideBlockInfo(target, BlockInfo.SIDE_R);
            if (update != null)
            {
                update.UpdateAllSide();
            }
        }
        if (forward)
        {
            update = GetSideBlockInfo(target, BlockInfo.SIDE_F);
            if (update != null)
            {
                update.UpdateAllSide();
            }
        }
        if (back)
        {
            update = GetSideBlockInfo(target, BlockInfo.SIDE_B);
            if (update != null)
            {
                update.UpdateAllSide();
            }
        }
    }

    /// <summary>
    /// キャラクターテンプレートを取得する
    /// </summary>
    /// <param name="type">キャラクタータイプ</param>
    /// <returns>ゲームキャラクター</returns>
    public GameCharacter GetCharacterPrefab(CharacterType type)
    {
        // A linear search that returns the first prefab with the matching type. None, or no match,
        // gives null.
        if (type == CharacterType.None) return null;
        for (int i = 0; i < characterPrefabs.Length; i++)
        {
            if (characterPrefabs[i].type == type)
            {
                return characterPrefabs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// アイテムテンプレートを取得する
    /// </summary>
    /// <param name="type">アイテムタイプ</param>
    /// <returns>アイテム</returns>
    public Item GetItemPrefab(int type)
    {
        // Same search for items, keyed by an int type.
        if (type == ItemType.NONE) return null;
        for (int i = 0; i < itemPrefabs.Length; i++)
        {
            if (itemPrefabs[i].type == type)
            {
                return itemPrefabs[i];
            }
        }

        return null;
    }

    /// <summary>
    /// ブロック情報に移動情報を書きこむ
    /// </summary>
    private void SetMoveInfo()
    {
        // Links each BlockInfo to its left, right, forward and back neighbours inside its own
        // panel only, and gives null at the panel edges. Links across containers are made later by
        // UpdateMoveInfo. Example in a 10 × 10 panel: the cell at row 0, column 9 gets left =
        // column 8, right = null, forward = row 1, back = null.
        for (int c = 0; c < blockInfos.Length; c++)
        {
            for (int p = 0; p < blockInfos[c].Length; p++)
            {
                BlockInfo[][] rows = blockInfos[c][p];
                for (int row = 0; row < rows.Length; row++)
                {
                    for (int col = 0; col < rows[row].Length; col++)
                    {
                        BlockInfo info = rows[row][col];

                        // Every panel needs at least two columns and two rows, because the first
                        // column reads col + 1 and the first row reads row + 1.
                        if (col == 0)
                        {
                            info.UpdateSide(null, BlockInfo.SIDE_L);
                            info.UpdateSide(rows[row][col + 1], BlockInfo.SIDE_R);
                        }
                        else if (col < rows[row].Length - 1)
                        {
                            info.UpdateSide(rows[row][col - 1], BlockInfo.SIDE_L);
                            info.UpdateSide(rows[row][col + 1], BlockInfo.SIDE_R);
                        }
                        else
                        {
                            info.UpdateSide(rows[row][col - 1], BlockInfo.SIDE_L);
                            info.UpdateSide(null, BlockInfo.SIDE_R);
                        }

                        if (row == 0)
                        {
                            info.UpdateSide(rows[row + 1][col], BlockInfo.SIDE_F);
                            info.UpdateSide(null, BlockInfo.SIDE_B);
                        }
                        else if (row < rows.Length - 1)
                        {
                            info.UpdateSide(rows[row + 1][col], BlockInfo.SIDE_F);
                            info.UpdateSide(rows[row - 1][col], BlockInfo.SIDE_B);
                        }
                        else
                        {
                            info.UpdateSide(null, BlockInfo.SIDE_F);
                            info.UpdateSide(rows[row - 1][col], BlockInfo.SIDE_B);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// ブロック情報の移動情報を更新する
    /// </summary>
    /// <param name="containerId">コンテナId</param>
    /// <param name="panelId">パネルId</param>
    private void UpdateMoveInfo(int containerId, int panelId)
    {
        // Only the border columns of the opened container are relinked, row by row. With a single
        // container there are no borders to link.
        if (panelContainerList.Count == 1)
        {
            return;
        }
        else if (containerId == 0)
        {
            for (int row = 0; row < blockMap.Length; row++)
            {
                // Container 0 has only a right border. With 10 columns, merged columns 9 and 10
                // are joined.
                BlockInfo side = blockMap[row][(containerId + 1) * panelColCount - 1];
                BlockInfo target = blockMap[row][(containerId + 1) * panelColCount];

                side.UpdateSide(target, BlockInfo.SIDE_R);
                target.UpdateSide(side, BlockInfo.SIDE_L);
            }
        }
        else if (containerId < panelContainerList.Count - 1)
        {
            for (int row = 0; row < blockMap.Length; row++)
            {
                // A middle container has both borders. For container 1 with 10 columns, the pairs
                // are columns 9/10 and 19/20.
                BlockInfo side = blockMap[row][containerId * panelColCount - 1];
                BlockInfo target = blockMap[row][containerId * panelColCount];

                side.UpdateSide(target, BlockInfo.SIDE_R);
                target.UpdateSide(side, BlockInfo.SIDE_L);

                side = blockMap[row][(containerId + 1) * panelColCount - 1];
                target = blockMap[row][(containerId + 1) * panelColCount];
                side.UpdateSide(target, BlockInfo.SIDE_R);
                target.UpdateSide(side, BlockInfo.SIDE_L);
            }
        }
        else
        {
            for (int row = 0; row < blockMap.Length; row++)
            {
                // The last container has only its left border. For container 2 with 10 columns,
                // that is columns 19/20.
                BlockInfo side = blockMap[row][containerId * panelColCount - 1];
                BlockInfo target = blockMap[row][containerId * panelColCount];
                
                side.UpdateSide(target, BlockInfo.SIDE_R);
                target.UpdateSide(side, BlockInfo.SIDE_L);
            }
        }
    }

    /// <summary>
    /// ブロックマップ上の行列を更新
    /// </summary>
    /// <param name="containerId">パネルコンテナ</param>
    /// <param name="panelId">パネルID</param>
    private void UpdateBlockMap(int containerId, int panelId)
    {
        // ブロックマップ情報を更新
        for (int row = 0; row < panelRowCount; row++)
        {
            // Copies the opened panel into merged columns containerId × panelColCount through that
            // plus panelColCount − 1. For example, container 2 with 10 columns fills columns 20 to
            // 29.
            for (int col = 0; col < panelColCount; col++)
            {
                blockMap[row][containerId * panelColCount + col] = blockInfos[containerId][panelId][row][col];
            }
        }

        // 移動情報を更新
        UpdateMoveInfo(containerId, panelId);
    }

    /// <summary>
    /// いずれかのパネルが開閉中
    /// </summary>
    /// <returns>true:開閉中</returns>
    private bool IsOpeningOrClosingPanel()
    {
        // Returns true as soon as any container is mid-open or mid-close.
        for (int i = 0; i < panelContainerList.Count; i++)
        {
            if (panelContainerList[i].isOpeningOrClosing)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// プレイヤー操作可否の切り替え
    /// </summary>
    /// <param name="enabled">コントロール中はfalse</param>
    private void SetPlayerMoveEnabled(bool enabled)
    {
        // Player control is only the UI raycast on blocks. true allows taps.
        ui.SetRaycastBlockEnabled(enabled);
    }

    /// <summary>
    /// すべてのパネルコンテナのロック判定切り替え
    /// </summary>
    /// <param name="locked">true:ロック</param>
    public void SetContainersLocked(bool locked)
    {
        // Panel button raycasts are the opposite of the lock.
        ui.SetRaycastPanelEnabled(!locked);
        for (int i = 0; i < panelContainerList.Count; i++)
        {
            SetContainerLocked(i, locked);
        }
    }

    /// <summary>
    /// 個別のパネルコンテナのロック判定切り替え
    /// </summary>
    /// <param name="containerId">コンテナId</param>
    /// <param name="locked">true:ロック</param>
    private void SetContainerLocked(int containerId, bool locked)
    {
        // The container the player stands on is locked whatever value is requested, so its panel
        // cannot be switched while the player is on it.
        if (player.currentBlock.containerId == containerId)
        {
            panelContainerList[containerId].SetLocked(true);
        }
        else
        {
            panelContainerList[containerId].SetLocked(locked);
        }
    }
}
