/*
 * Marks itself as a wall item, puts back its normal material when a limited-use item finishes use,
 * and after a move updates movement info on both the block it left and the block it entered.
 */
using UnityEngine;

public class WallItem : Item {

    protected override void Init() {
        base.Init();
        isWallItem = true;
    }

    public override void OnFinishUse() {
        if (useLimit > 0) itemRenderer.material = AppManager.instance.itemMaterials[this.useLevel];
        base.OnFinishUse();
    }

    public override void Deploy(Block dstBlock) {
        Block prevBlock = this.currentBlock;
        base.Deploy(dstBlock);

        UpdateMoveInfo(prevBlock, dstBlock);
    }

    protected void UpdateMoveInfo(Block prevBlock, Block dstBlock) {
        if (prevBlock != null) LevelManager.UpdateMoveInfo(prevBlock.blockInfo, false, false, true, false);
        if (dstBlock != null) LevelManager.UpdateMoveInfo(dstBlock.blockInfo, false, false, true, false);
    }
}
