/*
 * A stackable warp pad paired with linkPoint; the pair opens and closes together, and the particle
 * effect shows the open state. Placing an item, an enemy stopping on it, or a warp closes it.
 * Removing the item, or any exit except a player in the middle of a warp, tries to reopen it. Open
 * refuses while either pad is covered or an enemy stands on the linked block, and starts a warp
 * when a player is already standing here.
 */
using UnityEngine;

public class WarpPoint : StackableItem {

    public WarpPoint linkPoint = null;

    private ParticleSystem particleSys = null;

    public bool isOpened = true;

    public override int type {
        get { return ItemType.WARP_POINT; }
    }

    protected override void Init() {
        base.Init();

        // The link is cleared here, so it must be assigned after Init and before Open, which reads
        // it.
        linkPoint = null;
        isOpened = true;
        particleSys = transform.FindChild("Particle").GetComponent<ParticleSystem>();
    }

    public override void OnFinishOpenPanel() {
        base.OnFinishOpenPanel();

        if (isOpened) particleSys.Play();
    }

    public override void OnStartClosePanel(float startAngle) {
        base.OnStartClosePanel(startAngle);

        particleSys.Stop();
    }

    public override void PutItem(FloorItem target) {
        this.floorItem = target;
        target.parentItem = this;
        Close();
    }

    public override void RemoveItem(FloorItem target) {
        this.floorItem = null;
        target.parentItem = null;
        Open();
    }

    public override void OnCharacterStop(GameCharacter target) {
        base.OnCharacterStop(target);

        if (!target.isPlayer) { // enemy
            Close();
        }
    }

    public override void OnCharacterEnter(GameCharacter target) {
        base.OnCharacterEnter(target);
    }

    public override void OnCharacterExit(GameCharacter target) {
        base.OnCharacterExit(target);

        if (!target.isPlayer) { // enemy
            Open();
        }
        else { // player
            if (((Player)target).isWarping) {
                // skip
            }
            else {
                Open();
            }
        }
    }

    public void OnPlayerWarped() {
        Close();
    }

    public void Open() {
        LevelManager scene = LevelManager.instance;

        // check floor
        if (!isTopItem) return;
        if (!linkPoint.isTopItem) return;

        // check enemy in current block
        if (scene.ExistEnemy(linkPoint.currentBlock.blockInfo)) return;

        // Set before the linked pad is opened, so that pad sees this one as open and does not call
        // back, which ends the mutual recursion.
        isOpened = true;
        particleSys.Play();
        if (!linkPoint.isOpened) linkPoint.Open();

        if(character != null && character.isPlayer) {
            scene.StartWarpPlayerWithSurprise(this);
        }
    }

    public void Close() {
        // Without a link, Close leaves the pad open.
        if (!isOpened) return;

        if (linkPoint != null) {
            isOpened = false;

            if (linkPoint.isOpened) linkPoint.Close();
            particleSys.Stop();
        }
    }

    /// <summary>
    /// Closes an open, linked pad that is covered by an item or holds an enemy.
    /// </summary>
    public void Refresh() {
        if (floorItem != null && linkPoint != null && isOpened) {
            Close();
        }
        else if (character != null && !character.isPlayer && linkPoint != null && isOpened) {
            Close();
        }
    }
}
