/*
 * Base character that lives on the folding panels, used by both the player and the enemies.
 * Move(BlockInfo) splits each step into a walk from the block centre to its edge, a switch of
 * currentBlock, and a walk (or slide, or ladder climb) to the next centre. Move(Vector3, Vector3)
 * interpolates lastPosition over time. OpenCloseUpper and OpenCloseLower place the character from
 * lastPosition while its panel rotates. OnStartOpenPanel and OnStartClosePanel must run before
 * those calls, because they store the start angle and rotation that the fold blends from. State,
 * animator parameters and block enter, exit and stop notifications are kept in step throughout.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class GameCharacter : MonoBehaviour {
    protected enum CharacterState {
        Idle,       // 가만히 있음
        Walking,    // 걸어다님
        Sliding,    // 경사면 미끄러짐
        Climbing,   // 사다리 타고 이동
        WaitingWarp,// 워프 기다림
        Warping     // 워프
    }

    protected const string PRM_SPEED = "Speed";
    protected const string PRM_IS_SLIDING = "IsSliding";
    protected const string PRM_IS_CLIMBING = "IsClimbing";

    /// <summary>
    /// Maps normalized time (0 to 1) to progress along a segment; the default is linear.
    /// </summary>
    public AnimationCurve animCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public PopupPuzzle.CharacterType type;
    /// <summary>
    /// Units per second on flat ground; slopeSpeed is used instead whenever currentBlock is a
    /// slope.
    /// </summary>
    public float speed = 2.0f;
    public float slopeSpeed = 2.0f;
    public float myRadius = 0.2f;
    public Transform rig;
    public Projector shadow;

    [HideInInspector]
    public BlockInfo currentBlock;
    [HideInInspector]
    public BlockInfo nextBlock;
    [HideInInspector]
    public StackableItem parentItem;    // 얘네들이 souble이니까 Character.currentBlock으로만 체크하는데, 상자 따위가 이동하면 현재 블럭 정보가 안바뀌기 때문에 체크용으로 따로 뺌.

    protected CharacterState state;
    protected Animator animator;
    /// <summary>
    /// Position along the current path, kept separately from transform.position so that a panel
    /// fold can be applied on top of it.
    /// </summary>
    protected Vector3 lastPosition = Vector3.zero;
    protected bool isCanceling;
    protected Item usedladder;
    protected float startAngle;
    protected Quaternion startRotation;
    protected UnityAction onCanceledMove;
    /// <summary>
    /// Holds the projector's configured far clip plane; OpenClose methods scale it and
    /// OnFinishOpenPanel restores it.
    /// </summary>
    protected float shadowFarClipPlane = 3f;

    protected LevelManager levelManager;
    protected RouteFinder routeFinder;
    protected UILevel ui;

    #region Property

    public virtual bool isPlayer {
        get { return false; }
    }

    public virtual bool isEnemy {
        get { return false; }
    }
    
    public bool isIdle {
        get { return state == CharacterState.Idle; }
    }

    public bool isSliding {
        get { return state == CharacterState.Sliding; }
    }

    public bool isClimbing {
        get { return state == CharacterState.Climbing; }
    }

    public bool isMoving {
        get { return (state == CharacterState.Walking) || (state == CharacterState.Sliding) || (state == CharacterState.Climbing); }
    }

    public bool isWaitingWarp {
        get { return state == CharacterState.WaitingWarp; }
    }

    public bool isWarping {
        get { return state == CharacterState.Warping; }
    }

    #endregion

    #region CreateInstance & Init

    public static GameCharacter NewInstance(GameCharacter prefab) {
        // Takes the object from the "Characters" pool. Only Player and the two enemy types get a
        // component, and any other type returns null.
        GameObject obj = PoolManager.Pools["Characters"].Spawn(prefab.gameObject, Vector3.zero, prefab.transform.rotation);
        GameCharacter character = null;
        if (prefab.type == PopupPuzzle.CharacterType.Player) {
            character = obj.GetComponent<Player>();
        } else if ((prefab.type == PopupPuzzle.CharacterType.Enemy1) || (prefab.type == PopupPuzzle.CharacterType.Enemy2)) {
            character = obj.GetComponent<Enemy>();
        }
        if (character != null) {
            character.type = prefab.type;
            // Awake runs only once per object, so a pooled object that is spawned again is reset
            // here.
            character.Init();
        }

        return character;
    }

    void Awake() {
        Init();
    }

    public virtual void Init() {
        state = CharacterState.Idle;
        levelManager = GameObject.Find("LevelManager").GetComponent<LevelManager>();
        routeFinder = GameObject.Find("RouteFinder").GetComponent<RouteFinder>();
        // Looks up scene objects by these exact names and needs them all to exist.
        ui = GameObject.Find("UI").GetComponent<UILevel>();
        animator = GetComponent<Animator>();
        currentBlock = null;
        nextBlock = null;
        parentItem = null;
        lastPosition = Vector3.zero;
        isCanceling = false;
        // Starts almost flat (5% height), matching a closed panel, until the open animation scales
        // the rig up.
        rig.localScale = new Vector3(1f, 0.05f, 1f);
        shadowFarClipPlane = shadow.farClipPlane;
    }

    #endregion

    public void CancelMove(UnityAction callback) {
        onCanceledMove = callback;
        isCanceling = true;
    }

    public void SetPositionByParentItem(StackableItem parentItem) {
        transform.position = parentItem.transform.position + (Vector3.up * parentItem.height * LevelManager.scale);
    }

    public void SetPosition(BlockInfo block) {
        // Exit and stop notices fire only when the block actually changes, so calling this with
        // the current block just snaps the character to its centre.
        BlockInfo oldBlock = currentBlock;
        transform.position = block.groundPosition.center;
        lastPosition = transform.position;
        currentBlock = block;
        if ((oldBlock != null) && (oldBlock != currentBlock)) {
            oldBlock.OnCharacterExit(this); // 워프 블럭 등에 통지
        }
        if (currentBlock != oldBlock) {
            currentBlock.OnCharacterStop(this); // 상자, 아이템 등에 통지
        }
    }

    public virtual void OnParentItemDeployed(StackableItem parentItem) {
        SetPosition(parentItem.currentBlock.blockInfo);
    }

    public virtual void OnParentItemBroken(StackableItem parentItem) {
        // If the broken item was sitting on another item, the character drops onto that item's
        // block. Otherwise it leaves its parent and settles on currentBlock.
        if (parentItem.parentItem != null) {
            parentItem.parentItem.OnCharacterStop(this);
            SetPosition(parentItem.parentItem.currentBlock.blockInfo);
        }
        else {
            this.parentItem = null;
            SetPosition(currentBlock);
        }
    }

    protected virtual void OnFinishedMove(UnityAction callback) {
        state = CharacterState.Idle;
        animator.SetFloat(PRM_SPEED, 0f);
        // Notifies the block where the character ends up, so boxes, items and similar objects can
        // react to an arrival.
        currentBlock.OnCharacterStop(this);
        if (callback != null) {
            callback();
        }
    }

    protected virtual void OnCanceledMove() {
        isCanceling = false;
        state = CharacterState.Idle;
        animator.SetFloat(PRM_SPEED, 0f);
        currentBlock.OnCharacterStop(this);
        if (onCanceledMove != null) {
            onCanceledMove();
        }
    }

    /// <summary>
    /// Duration is distance divided by speed. For example, a distance of 1 at speed 2 takes 0.5
    /// seconds, with progress shaped by animCurve. The slope check reads currentBlock, so once
    /// Move(BlockInfo) has switched blocks, the second half uses slopeSpeed when the destination is
    /// a slope.
    /// </summary>
    public IEnumerator Move(Vector3 srcPos, Vector3 dstPos) {
        float startTime = Time.time;
        Vector3 moveDistance = dstPos - srcPos;
        float duration = (currentBlock.isS) ? moveDistance.magnitude / slopeSpeed : moveDistance.magnitude / speed;
        while ((Time.time - startTime) < duration) {
            lastPosition = srcPos + moveDistance * animCurve.Evaluate((Time.time - startTime) / duration);
            // During a fold only lastPosition moves, and OpenCloseUpper and OpenCloseLower map it
            // onto the rotating panel.
            if (!LevelManager.GetPanelContainer(currentBlock).isOpeningOrClosing) {
                transform.position = lastPosition;
            }
            yield return null;
        }
        // Snaps to the exact end point, because the last frame usually stops short of t = 1.
        lastPosition = dstPos;
        if (!LevelManager.GetPanelContainer(currentBlock).isOpeningOrClosing) {
            transform.position = lastPosition;
        }
    }

    protected IEnumerator Move(BlockInfo dstBlock) {
        Vector3 dstPos = Vector3.zero;

        usedladder = null;
        state = CharacterState.Walking;
        // Faces the direction of travel: 90 for right, -90 for left, 0 for forward, -180 for back.
        transform.localRotation = Quaternion.AngleAxis(GetAngle(dstBlock.cell), Vector3.up);

        if (dstBlock.cell.col > currentBlock.cell.col) { // 오른쪽으로 이동
            dstPos = currentBlock.groundPosition.right;
            yield return StartCoroutine(Move(currentBlock.groundPosition.center, dstPos));
            UpdateCurrentBlock(dstBlock);
        }
        else if (dstBlock.cell.col < currentBlock.cell.col) { // 왼쪽으로 이동
            dstPos = currentBlock.groundPosition.left;
            yield return StartCoroutine(Move(currentBlock.groundPosition.center, dstPos));
            UpdateCurrentBlock(dstBlock);
        }
        else {
            float deltaHeight;

            if (dstBlock.cell.row > currentBlock.cell.row) { // 정면으로 이동
                deltaHeight = dstBlock.groundPosition.center.y - currentBlock.groundPosition.center.y;
                // A forward rise of less than 0.25 is walked. Going forward onto a lower block
                // always walks, because the difference is negative.
                if (deltaHeight < 0.25f) {
                    dstPos = currentBlock.groundPosition.forward;
                    yield return StartCoroutine(Move(currentBlock.groundPosition.center, dstPos));
                    UpdateCurrentBlock(dstBlock);
                }
                else { // 세로로 0.25f 이상 차이나면 사다리 탐
                    // Uses the ladder on the lower block (here the current one) and stops myRadius
                    // short of the edge before climbing.
                    usedladder = currentBlock.GetItem(ItemType.LADDER);
                    usedladder.OnStartUse();
                    Vector3 ladderPos = currentBlock.groundPosition.forward + (Vector3.back * myRadius);
                    yield return StartCoroutine(Move(currentBlock.groundPosition.center, ladderPos));
                    UpdateCurrentBlock(dstBlock);

                    state = CharacterState.Climbing;
                    animator.SetBool(PRM_IS_CLIMBING, true);
                    yield return StartCoroutine(Move(ladderPos, dstBlock.groundPosition.back + (Vector3.back * myRadius)));
                    dstPos = dstBlock.groundPosition.back + (Vector3.back * myRadius);
                    animator.SetBool(PRM_IS_CLIMBING, false);
                }
            }
            else if (dstBlock.cell.row < currentBlock.cell.row) { // 후면으로 이동
                deltaHeight = currentBlock.groundPosition.center.y - dstBlock.groundPosition.center.y;
                if (deltaHeight < 0.25f) {
                    dstPos = currentBlock.groundPosition.back;
                    yield return StartCoroutine(Move(currentBlock.groundPosition.center, dstPos));
                    UpdateCurrentBlock(dstBlock);
                }
                else { // 세로로 0.25f 이상 차이나면 사다리 탐
                    // Going back down by 0.25 or more uses the ladder that stands on the lower
                    // destination block.
                    usedladder = dstBlock.GetItem(ItemType.LADDER);
                    usedladder.OnStartUse();
                    Vector3 ladderPos = currentBlock.groundPosition.back + (Vector3.back * myRadius);
                    yield return StartCoroutine(Move(currentBlock.groundPosition.center, ladderPos));
                    // Turns to face the current block's own cell (angle 0) for the climb down,
                    // then turns to the travel direction once the climb ends.
                    transform.localRotation = Quaternion.AngleAxis(GetAngle(currentBlock.cell), Vector3.up);
                    UpdateCurrentBlock(dstBlock);

                    state = CharacterState.Climbing;
                    animator.SetBool(PRM_IS_CLIMBING, true);
                    yield return StartCoroutine(Move(ladderPos, dstBlock.groundPosition.forward + (Vector3.back * myRadius)));
                    dstPos = dstBlock.groundPosition.forward + (Vector3.back * myRadius);
                    animator.SetBool(PRM_IS_CLIMBING, false);
                    transform.localRotation = Quaternion.AngleAxis(GetAngle(dstBlock.cell), Vector3.up);
                }
            }
        }

        if (usedladder != null) {
            usedladder.OnFinishUse();
        }

        // The final half runs from the edge, or ladder top, to the destination centre, as a slide
        // if the destination is a slope.
        animator.SetBool(PRM_IS_SLIDING, dstBlock.isS);
        if (dstBlock.isS) {
            state = CharacterState.Sliding;
        }
        else {
            state = CharacterState.Walking;
        }
        yield return StartCoroutine(Move(dstPos, dstBlock.groundPosition.center));
    }

    void UpdateCurrentBlock(BlockInfo dstBlock) {
        // Exit is sent before currentBlock changes so the old block still sees this character as
        // leaving it.
        currentBlock.OnCharacterExit(this);
        dstBlock.OnCharacterEnter(this);
        currentBlock = dstBlock;
    }

    /// <summary>
    /// Tilts lastPosition about the panel's hinge: y becomes lastPosition.y times sin, and z is
    /// shifted by lastPosition.y times cos. The rig height is 1 - (angle - 90) / 90, so 90 gives 1,
    /// 135 gives 0.5 and 180 gives 0.
    /// </summary>
    public virtual void OpenCloseUpper(float scale, float angle, float sin, float cos) {
        float length = lastPosition.y;
        transform.position = new Vector3(lastPosition.x, length * sin, (length * cos) + lastPosition.z);
        if (!isWarping && !isWaitingWarp) {
            rig.localScale = new Vector3(1f, 1f - ((angle-90f) / 90f), 1f);
            shadow.farClipPlane = (1f - ((angle - 90f) / 90f)) * shadowFarClipPlane;
            if (isClimbing) {
                transform.localRotation = Quaternion.AngleAxis(angle - 90f, Vector3.left);
            }
            else {
                // The blend amount runs from 0 at the start angle, either 90 for a panel closing
                // from upright or 180 for one opening from flat.
                if (startAngle == 90f) {
                    transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(angle - 90f, 180f, 0f), (angle - 90f) / 90f);
                }
                else {
                    transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(angle - 90f, 180f, 0f), (180f - angle) / 90f);
                }
            }
        }
    }

    public virtual void OpenCloseLower(float scale, float angle, float sin, float cos) {
        // r is the panel's depth; the character turns around the far edge at z = r, by its
        // distance h from that edge.
        float r = LevelManager.scale * LevelManager.panelRowCount;
        float h = r - lastPosition.z;
        transform.position = new Vector3(lastPosition.x, h * sin + lastPosition.y, h * cos + r);
        if (!isWarping && !isWaitingWarp) {
            // Scale runs opposite to the upper half: 90 gives 0 and 180 gives 1.
            rig.localScale = new Vector3(1f, (angle - 90f) / 90f, 1f);
            shadow.farClipPlane = ((angle - 90f) / 90f) * shadowFarClipPlane;
            if (!isClimbing && !isSliding) {
                transform.localRotation = Quaternion.Lerp(startRotation, Quaternion.Euler(0f, 180f, 0f), (180f - angle) / 90f);
            }
        }
    }

    protected bool CanMove(BlockInfo dstBlock) {
        // Turns the step into a side. Column is checked first, and the same cell returns false.
        BlockCell src = currentBlock.cell, dst = dstBlock.cell;
        int dCol = dst.col - src.col, dRow = dst.row - src.row;
        int side;
        if (dCol > 0) {
            side = BlockInfo.SIDE_R;
        }
        else if (dCol < 0) {
            side = BlockInfo.SIDE_L;
        }
        else if (dRow > 0) {
            side = BlockInfo.SIDE_F;
        }
        else if (dRow < 0) {
            side = BlockInfo.SIDE_B;
        }
        else {
            return false;
        }

        // 드래그중인 아이템이 있으면 그 주위는 못감
        if ((ui.draggingItem != null) && (ui.draggingItem.currentBlock != null)) {
            // A wall item being dragged blocks a forward exit from the block it occupies or is
            // being dragged onto.
            if (side == BlockInfo.SIDE_F) {
                if ((currentBlock == ui.draggingItem.currentBlock.blockInfo) || (currentBlock == ui.draggingItem.draggingBlock.blockInfo)) {
                    if (ui.draggingItem.isWallItem) return false;
                }
            }

            // Entering the item's block is blocked from behind by a wall item, and from any other
            // side by a floor item.
            if ((dstBlock == ui.draggingItem.currentBlock.blockInfo) || (dstBlock == ui.draggingItem.draggingBlock.blockInfo)) {
                if (side == BlockInfo.SIDE_B) {
                    if (ui.draggingItem.isWallItem) return false;
                }
                else if (ui.draggingItem.isFloorItem) return false;
            }
        }

        // With no drag conflict, the block's own per-side passability decides.
        return currentBlock.canMove[side];
    }

    protected float GetAngle(BlockCell dstCell) {
        int dCol = dstCell.col - currentBlock.cell.col;
        int dRow = dstCell.row - currentBlock.cell.row;
        if (dCol > 0) return 90f;
        if (dCol < 0) return -90f;
        if (dRow > 0) return 0f;
        // The same cell gives 0, the same as forward.
        if (dRow < 0) return -180f;

        return 0f;
    }

    public virtual void OnGameClear(LevelScore levelScore) {
    }

    public virtual void OnStartOpenPanel(float startAngle) {
        // A panel that opens from upright keeps the character standing, facing 180. Otherwise it
        // starts tilted 90 about x, lying flat with the panel.
        if (startAngle == 90f) {
            transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
        }
        else {
            transform.localRotation = Quaternion.Euler(90f, 180f, 0f);
        }
        // currentBlock is unchanged here, so this only snaps to the centre and resets lastPosition
        // without any notifications.
        SetPosition(currentBlock);
        this.startAngle = startAngle;
        startRotation = transform.localRotation;
        // Hides the shadow during the opening; OnFinishOpenPanel restores it.
        shadow.farClipPlane = 0f;
    }

    public virtual void OnFinishOpenPanel() {
        shadow.farClipPlane = shadowFarClipPlane;
    }

    public virtual void OnStartClosePanel(float startAngle) {
        this.startAngle = startAngle;
        startRotation = transform.localRotation;
    }

    public virtual void OnFinishClosePanel() {
        // Releases a ladder left in use when a panel closes partway through a climb.
        if (isClimbing && (usedladder != null)) {
            usedladder.OnFinishUse();
        }
    }
}
