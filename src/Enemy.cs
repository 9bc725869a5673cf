/*
 * Drives an enemy that walks on its own, one block per step, while a panel is open and the game is
 * being played. Opening a panel starts the AutoMove coroutine, and closing one sets the shared
 * cancel flag that the loop checks. Each pass of the loop calls GetNext, which tries the four
 * sides of the current block in an order set by the last step's direction. The enemy then either
 * attacks a player on the target, turns away from another enemy, or walks using the base Move.
 * UpdateDirect stores each chosen direction so that the next search keeps following the same
 * turning rule.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class Enemy : GameCharacter {
    protected const string PRM_IS_LOSE = "IsLose";

    /// <summary>
    /// When false, FindNextBlock rejects any neighbour whose ground centre is at a different
    /// height, so this enemy never changes level.
    /// </summary>
    public bool canMoveUpDown;
    
    /// <summary>
    /// Row and column offset of the last step taken. The start value (row 0, col 1) makes the first
    /// search try the F, R, B, L order. If this ever becomes (0, 0), GetNext finds no branch and
    /// the enemy stands still.
    /// </summary>
    private BlockCell direct = new BlockCell(0, 1);
    private BlockCell directPrev = new BlockCell(0, 0);

    public override bool isEnemy {
        get { return true; }
    }

    public override void OnGameClear(LevelScore levelScore) {
        base.OnGameClear(levelScore);
        // Switches the animator to its losing pose when the level is cleared.
        animator.SetBool(PRM_IS_LOSE, true);
    }

    public override void OnFinishOpenPanel() {
        base.OnFinishOpenPanel();
        
        // Only starts walking during play, so a panel that opens after a clear or loss leaves the
        // enemy idle.
        if (LevelManager.gameState != PopupPuzzle.GameState.Playing) {
            return;
        }
        
        StartAutoMove();
    }

    public override void OnStartClosePanel(float startAngle) {
        base.OnStartClosePanel(startAngle);
        // Only raises the cancel flag; AutoMove decides when to stop, once it reaches a block that
        // is not a slope.
        CancelMove(null);
    }

	public void StartAutoMove() {
        state = CharacterState.Walking;
        animator.SetFloat(PRM_SPEED, 1f);
        // Clears any cancel left over from an earlier close, so the new loop does not exit
        // straight away.
        isCanceling = false;
        StartCoroutine(AutoMove(OnFinishedAutoMove));
	}

	protected void OnFinishedAutoMove() {
        state = CharacterState.Idle;
        animator.SetFloat(PRM_SPEED, 0f);
	}

    /// <summary>
    /// Runs until the level is cleared or a move is cancelled, and waits one second between steps.
    /// OnFinishedMove runs the callback after each step and after an attack, which sets Idle, so a
    /// dead end only finishes once and then keeps polling.
    /// </summary>
    protected IEnumerator AutoMove(UnityAction callback) {
        bool isPlayerOnNextBlock = false;
        bool isEnemyOnNextBlock = false;
        BlockInfo dstBlock = null;
        BlockInfo stopBlock = null;

        while (true) {
            if (LevelManager.gameState == PopupPuzzle.GameState.GameClear) { // 클리어
                // Turns the enemy to face 180 degrees on the vertical axis once the level is
                // cleared.
                transform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
                OnFinishedMove(callback);
                yield break;
            }
            
            // A cancel takes effect only when the enemy is off a slope and its block's panel is no
            // longer the container's current panel. Otherwise the flag is dropped and walking goes
            // on.
            if (isCanceling && (!currentBlock.isS)) {
                if (currentBlock.panelId != LevelManager.GetPanelContainer(currentBlock).currentPanelId) {
                    OnCanceledMove();
                    yield break;
                }
                isCanceling = false;
            }
            // Pauses while the UI holds a waiting or dragged item, but never mid-slope, so a slide
            // always completes.
            if (((ui.waitingItem != null) || (ui.draggingItem != null)) && (!currentBlock.isS)) {
                yield return new WaitForSeconds(1f);
                continue;
            }

            dstBlock = GetNext();
            stopBlock = null;
            nextBlock = null;
            if (dstBlock == null) { // 더이상 갈 곳이 없으면
                if (state != CharacterState.Idle) {
                    OnFinishedMove(callback);
                }
            }
            else {
                // 보고 있는 패널이 열리거나 닫히는 중이면 잠시 기다림
                if ((currentBlock.containerId != dstBlock.containerId) && LevelManager.GetPanelContainer(dstBlock).isOpeningOrClosing) {
                    UpdateDirect(dstBlock);
                    yield return new WaitForSeconds(1f);
                    continue;
                }

                if (dstBlock.isS) { // 경사면
                    // On a slope the player and enemy checks use the block where the slide would
                    // stop, not the first slope block.
                    stopBlock = routeFinder.GetStoppableBlock(dstBlock);
                }
                if (stopBlock != null) {
                    isPlayerOnNextBlock = levelManager.ExistPlayer(stopBlock);
                    isEnemyOnNextBlock = levelManager.ExistOtherEnemy(stopBlock, this);
                }
                else {
                    isPlayerOnNextBlock = levelManager.ExistPlayer(dstBlock);
                    isEnemyOnNextBlock = levelManager.ExistOtherEnemy(dstBlock, this);
                }
                if (isPlayerOnNextBlock) { // 다음 칸에 플레이어가 있으면 공격
                    transform.localRotation = Quaternion.AngleAxis(GetAngle(dstBlock.cell), Vector3.up);
                    OnFinishedMove(callback);
                }
                else if (isEnemyOnNextBlock) { // 적 캐릭터가 있으면 건너뜀
                    // Recording the blocked direction changes the side order of the next GetNext,
                    // so the enemy turns instead of pushing into the other enemy.
                    UpdateDirect(dstBlock);
                }
                else { // 이동
                    if (stopBlock != null) {
                        nextBlock = stopBlock;
                    }
                    else {
                        nextBlock = dstBlock;
                    }
                    UpdateDirect(dstBlock);
                    state = CharacterState.Walking;
                    animator.SetFloat(PRM_SPEED, 1f);
                    yield return StartCoroutine(Move(dstBlock));
                    OnFinishedMove(callback);
                    // Slope steps loop without the one second wait, which chains a slide from
                    // block to block.
                    if (currentBlock.isS) { // 경사면에서는 딜레이 안통, 바로 보냄
                        continue;
                    }
                }
            }

            yield return new WaitForSeconds(1f);
        }
	}

    #region FindBlockInfo

    //--------------------------------------------------------------------------

    private BlockInfo FindNextBlock(BlockInfo target, int[] prioritySides) {
        // Returns the first side in priority order that is open on the target block, has a
        // neighbour, and holds no other enemy. A negative entry ends the search early, and null
        // means every side failed.
        for (int i = 0; i < prioritySides.Length; i++) {
            int side = prioritySides[i];
            if (side < 0) break;
            if (target.canMove[side]) {
                BlockInfo sideBlock = LevelManager.GetSideBlockInfo(target, side);
                if ((sideBlock != null) && (!levelManager.ExistOtherEnemy(sideBlock, this))) {
                    if (canMoveUpDown) {
                        return sideBlock;
                    }
                    else if (sideBlock.groundPosition.center.y == currentBlock.groundPosition.center.y) {
                        return sideBlock;
                    }
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Turns the last step direction into a side order. For example, after a step of (row 1, col 0)
    /// the order is L, F, R, B. Column is tested before row, so a diagonal offset counts as
    /// sideways.
    /// </summary>
    private BlockInfo GetNext() {
        int[] prioritySides = new int[4];
        BlockInfo target = currentBlock;
        BlockInfo next = null;

        if (direct.col > 0) {
            prioritySides[0] = BlockInfo.SIDE_F; prioritySides[1] = BlockInfo.SIDE_R; prioritySides[2] = BlockInfo.SIDE_B; prioritySides[3] = BlockInfo.SIDE_L;
            next = FindNextBlock(target, prioritySides);
        }
        else if (direct.col < 0) {
            prioritySides[0] = BlockInfo.SIDE_B; prioritySides[1] = BlockInfo.SIDE_L; prioritySides[2] = BlockInfo.SIDE_F; prioritySides[3] = BlockInfo.SIDE_R;
			next = FindNextBlock(target, prioritySides);
        }
        else if (direct.row > 0) {
            prioritySides[0] = BlockInfo.SIDE_L; prioritySides[1] = BlockInfo.SIDE_F; prioritySides[2] = BlockInfo.SIDE_R; prioritySides[3] = BlockInfo.SIDE_B;
            next = FindNextBlock(target, prioritySides);
        }
        else if (direct.row < 0) {
            prioritySides[0] = BlockInfo.SIDE_R; prioritySides[1] = BlockInfo.SIDE_B; prioritySides[2] = BlockInfo.SIDE_L; prioritySides[3] = BlockInfo.SIDE_F;
			next = FindNextBlock(target, prioritySides);
        }

        return next;
    }

    private void UpdateDirect(BlockInfo toBlock) {
        if (toBlock == null) {
            return;
        }
        // Copies the old direction into directPrev only when the two differ.
        if ((directPrev.row != direct.row) || (directPrev.col != direct.col)) {
            directPrev = direct;
        }
        // Stored as an offset from the current block, so it is measured before Move changes
        // currentBlock.
        direct = new BlockCell(toBlock.cell.row - currentBlock.cell.row, toBlock.cell.col - currentBlock.cell.col);
    }

    #endregion
}
