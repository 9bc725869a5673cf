/*
 * An item other things can stand on. It keeps at most one floor item and one character above it
 * and passes its own moves, deployments, breakage and use state along that chain. Init finds the
 * optional "F" and "W" children and keeps their colliders, renderers and starting vertices, which
 * the fold methods reshape and the highlight methods recolour. Every link is two-way: this item
 * stores the object above it, and that object's parentItem points back. PutItem, RemoveItem and
 * the character hooks set and clear both sides together.
 */
using UnityEngine;

public class StackableItem : FloorItem {

    [HideInInspector]
    public GameCharacter character;

    [HideInInspector]
    public FloorItem floorItem;

    protected BoxCollider floorCollider;
    protected BoxCollider wallCollider;

    protected Vector3[] orgFloorVertices;
    protected Vector3[] orgWallVertices;

    protected MeshRenderer floorRenderer;
    protected MeshRenderer wallRenderer;

    /// <summary>
    /// Looks only at the floor item; a character standing here does not count.
    /// </summary>
    public bool isTopItem {
        get { return floorItem == null; }
    }

    /// <summary>
    /// Also true when the item above is not stackable. For example, a plain floor item on this
    /// crate still leaves it the topmost stackable item.
    /// </summary>
    public bool isTopStackableItem {
        get {
            if (floorItem == null) return true;
            else if(!floorItem.isStackableItem) return true;
            return false;
        }
    }

    protected override void Init() {
        base.Init();
        // Links are cleared on every Init so that a reused item starts with nothing on top.
        isStackableItem = true;

        // items
        character = null;
        floorItem = null;

        // floor
        Transform tr = transform.FindChild("F");
        if (tr != null) {
            floorCollider = tr.GetComponent<BoxCollider>();
            floorRenderer = tr.GetComponent<MeshRenderer>();
            MeshFilter mf = tr.GetComponent<MeshFilter>();
            if(mf != null) {
                // These vertices are the rest shape the fold methods deform from each time.
                orgFloorVertices = mf.mesh.vertices;
            }
        }

        // wall
        tr = transform.FindChild("W");
        if (tr != null) {
            wallCollider = tr.GetComponent<BoxCollider>();
            wallRenderer = tr.GetComponent<MeshRenderer>();
            MeshFilter mf = tr.GetComponent<MeshFilter>();
            if (mf != null) {
                orgWallVertices = mf.mesh.vertices;
            }
        }
    }

    /// <summary>
    /// The block and the ladders are told first, then the items above, while the links still exist.
    /// Links are cleared before base.Break runs last.
    /// </summary>
    protected override void Break() {
        // current block
        currentBlock.OnBrokenItem(this);

        // ladder
        RefreshLadder(currentBlock.blockInfo);

        // floor item
        if (floorItem != null) floorItem.OnParentItemBroken(this);

        // character
        if (character != null) character.OnParentItemBroken(this);

        character = null;
        floorItem = null;

        base.Break();
    }

    public override void SetPosition(Block dstBlock) {
        base.SetPosition(dstBlock);

        // floor item
        if (floorItem != null) floorItem.SetPositionByParentItem(this);

        // character
        if (character != null) character.SetPositionByParentItem(this);
    }

    public override void OnStartDragging() {
        base.OnStartDragging();

        // The colliders stay off for the whole drag. OnStopDragging turns them back on before the
        // base class handles the drop.
        if (floorCollider != null) floorCollider.enabled = false;
        if (wallCollider != null) wallCollider.enabled = false;
    }

    public override void OnStopDragging(UILevel ui, Block dstBlock) {
        if (floorCollider != null) floorCollider.enabled = true;
        if (wallCollider != null) wallCollider.enabled = true;

        base.OnStopDragging(ui, dstBlock);
    }

    /// <summary>
    /// Unlike OnCharacterEnter, a stopping character also starts use.
    /// </summary>
    public virtual void OnCharacterStop(GameCharacter target) {
        this.character = target;
        target.parentItem = this;
        OnStartUse();
    }

    public virtual void OnCharacterEnter(GameCharacter target) {
        this.character = target;
        target.parentItem = this;
    }

    /// <summary>
    /// Starts use first when nothing started it, for example after an enter with no stop, so that
    /// OnFinishUse always follows a start.
    /// </summary>
    public virtual void OnCharacterExit(GameCharacter target) {
        if (!isInUse) {
            OnStartUse();
        }
        OnFinishUse();

        this.character = null;
        target.parentItem = null;
    }

    public virtual void PutItem(FloorItem target) {
        this.floorItem = target;
        target.parentItem = this;
    }

    public virtual void RemoveItem(FloorItem target) {
        this.floorItem = null;
        target.parentItem = null;
    }

    /// <summary>
    /// Use spreads down the stack. A start runs here first and then below; a finish runs below
    /// first and then here.
    /// </summary>
    public override void OnStartUse() {
        base.OnStartUse();
        if (parentItem != null) {
            parentItem.OnStartUse();
        }
    }

    public override void OnFinishUse() {
        if (parentItem != null) {
            parentItem.OnFinishUse();
        }
        base.OnFinishUse();
    }

    public override void Deploy(Block dstBlock) {
        // Saved before base.Deploy replaces currentBlock, so the old block can still be updated.
        Block prevBlock = this.currentBlock;
        base.Deploy(dstBlock);

        // floor item
        if (floorItem != null) floorItem.OnParentItemDeployed(this);

        // character
        if (character != null) character.OnParentItemDeployed(this);

        UpdateMoveInfo(prevBlock, dstBlock);
        if (prevBlock != null) RefreshLadder(prevBlock.blockInfo);
        // Ladders on both the old and the new block, and on their side neighbours, are refreshed
        // because a stack moved between them.
        if (dstBlock != null) RefreshLadder(dstBlock.blockInfo);
    }

    public override void OnParentItemDeployed(StackableItem parentItem) {
        base.OnParentItemDeployed(parentItem);

        // floor item
        if (floorItem != null) floorItem.OnParentItemDeployed(this);

        // character
        if (character != null) character.OnParentItemDeployed(this);
    }

    public override void SetPositionByParentItem(StackableItem parentItem) {
        base.SetPositionByParentItem(parentItem);

        // floor item
        if (floorItem != null) floorItem.SetPositionByParentItem(this);

        // character
        if (character != null) character.SetPositionByParentItem(this);
    }

    public override void OpenCloseUpper(float scale, float angle, float sin, float cos) {
        // The item itself and each child mesh are deformed from their own saved vertices, with a
        // zero offset.
        OpenCloseUpper(gameObject, scale, angle, sin, cos, orgVertices, 0f);
        if (orgFloorVertices != null) OpenCloseUpper(floorCollider.gameObject, scale, angle, sin, cos, orgFloorVertices, 0f);
        if (orgWallVertices != null) OpenCloseUpper(wallCollider.gameObject, scale, angle, sin, cos, orgWallVertices, 0f);
    }

    public override void OpenCloseLower(float scale, float angle, float sin, float cos) {
        OpenCloseLower(gameObject, scale, angle, sin, cos, orgVertices, 0f);
        if (orgFloorVertices != null) OpenCloseLower(floorCollider.gameObject, scale, angle, sin, cos, orgFloorVertices, 0f);
        if (orgWallVertices != null) OpenCloseLower(wallCollider.gameObject, scale, angle, sin, cos, orgWallVertices, 0f);
    }

    public virtual void HighlightFloor(bool isON) {
        if(floorRenderer != null) {
            if (isON) {
                // Both material tables are indexed by useLevel, so the highlight tracks how much
                // the item has been used.
                floorRenderer.material = AppManager.instance.itemHightlightMaterials[this.useLevel];
            }
            else {
                floorRenderer.material = AppManager.instance.itemMaterials[this.useLevel];
            }
        }
    }

    public virtual void HighlightWall(bool isON) {
        if (wallRenderer != null) {
            if (isON) {
                wallRenderer.material = AppManager.instance.itemHightlightMaterials[this.useLevel];
            }
            else {
                wallRenderer.material = AppManager.instance.itemMaterials[this.useLevel];
            }
        }
    }

    /// <summary>
    /// Refreshes the ladder on the given block and the one on its SIDE_B neighbour. A null block
    /// does nothing.
    /// </summary>
    private void RefreshLadder(BlockInfo target) {
        if(target == null) {
            return;
        }

        Item ladder = target.GetItem(ItemType.LADDER);
        if (ladder != null) ((ItemLadder)ladder).Refresh();

        BlockInfo sideBlock = LevelManager.GetSideBlockInfo(target, BlockInfo.SIDE_B);
        if (sideBlock != null) {
            ladder = sideBlock.GetItem(ItemType.LADDER);
            if (ladder != null) ((ItemLadder)ladder).Refresh();
        }
    }
}
