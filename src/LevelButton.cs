/*
 * Drives one level tile on the level select screen. SetLevelInfo is expected to be called once
 * after the tile is created: it shows the level number and adds a child overlay built from one of
 * three prefabs for the locked, unlockable or unlocked state. subObject holds that overlay and
 * type holds the state. SetUnlockable and SetUnlock swap the overlay and the button's
 * interactability, and ZoomUnlockKey animates the key on the unlockable overlay. Clicks go to the
 * UISelectLevel on the scene object named "UI": the tile sends its LevelInfo, and the unlock
 * button sends this tile.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;


public class LevelButton : MonoBehaviour {
    public GameObject lockedPrefab;
    public GameObject unlockedPrefab;
    public GameObject unlockablePrefab;

    /// <summary>子クラスで作成後に参照</summary>
    [HideInInspector]
    public LevelInfo levelInfo;

    /// <summary>
    /// Star tints: unearned stars are white at 30% alpha, and earned stars are opaque yellow.
    /// </summary>
    private static Color COLOR_STAR_NONE = new Color(1f, 1f, 1f, 0.3f);
    private static Color COLOR_STAR = new Color(1f, 0.9f, 0f, 1f);

    public enum ButtonType {
        Locked = 0,
        Unlocked = 1,
        Unlockable = 2,
    }
    /// <summary>
    /// SetUnlockable and SetUnlock return early when type already equals their target state.
    /// </summary>
    private ButtonType type;

    private Button button;
    private GameObject subObject;
    private UISelectLevel ui;


    void Awake() {
        // Requires a scene object named "UI" carrying UISelectLevel, and a Button on this object,
        // before SetLevelInfo runs.
        ui = GameObject.Find("UI").GetComponent<UISelectLevel>();
        button = GetComponent<Button>();
    }

    public void OnClickLevel() {
        ui.OnClickLevel(levelInfo);
    }

    public void OnClickUnlock() {
        ui.OnClickUnlock(this);
    }

    public void SetLevelInfo(ButtonType buttonType, LevelInfo levelInfo, LevelScore score, int playNums) {
        this.levelInfo = levelInfo;
        type = buttonType;
        Text text = transform.FindChild("LevelNo").GetComponent<Text>();

        // レベル表示
        text.text = levelInfo.levelNo.ToString();
        // The level click is registered in every state, but Locked and Unlockable set interactable
        // false, so it only fires after SetUnlock re-enables the button.
        button.onClick.AddListener(OnClickLevel);   // ボタン押下の関数登録

        // ステージの状態によって配置するプレハブと設定内容を変える
        if(buttonType == ButtonType.Unlockable) {
            // 解除可能
            button.interactable = false;
            // Each prefab is instantiated with its own local pose and then parented with
            // worldPositionStays false, so that pose stays relative to this tile.
            subObject = Instantiate(unlockablePrefab, unlockablePrefab.transform.localPosition, unlockablePrefab.transform.localRotation) as GameObject;

            // The unlockable prefab must contain a child "Button_Unlock" that has a Button.
            Button unlockButton = subObject.transform.FindChild("Button_Unlock").GetComponent<Button>();
            unlockButton.onClick.AddListener(OnClickUnlock);   // ボタン押下の関数登録
        } else if(buttonType == ButtonType.Locked) {
            // ロック中
            button.interactable = false;
            subObject = Instantiate(lockedPrefab, lockedPrefab.transform.localPosition, lockedPrefab.transform.localRotation) as GameObject;
        } else {
            // 解除済
            button.interactable = true;
            subObject = Instantiate(unlockedPrefab, unlockedPrefab.transform.localPosition, unlockedPrefab.transform.localRotation) as GameObject;
        }

        subObject.transform.SetParent(transform, false);
        subObject.transform.localScale = Vector3.one;

        // SetLevelScore searches the overlay for "Steps" and "Stars" children, which here is the
        // unlocked prefab.
        if(buttonType == ButtonType.Unlocked) {
            SetLevelScore(score);
        }
    }

    public void SetUnlockable() {
        if(type == ButtonType.Unlockable) return;

        // The old overlay is destroyed before the unlockable one replaces it; Destroy takes effect
        // at the end of the frame.
        Destroy(subObject);

        // 解除可能
        subObject = Instantiate(unlockablePrefab, unlockablePrefab.transform.localPosition, unlockablePrefab.transform.localRotation) as GameObject;
        subObject.transform.SetParent(transform, false);
        subObject.transform.localScale = Vector3.one;

        button.interactable = false;
        Button unlockButton = subObject.transform.FindChild("Button_Unlock").GetComponent<Button>();
        unlockButton.onClick.AddListener(OnClickUnlock);   // ボタン押下の関数登録

        type = ButtonType.Unlockable;
    }

    /// <summary>
    /// Does nothing unless the tile is Unlockable. It sets the key Animator's IsStopped parameter,
    /// then moves the key from where it is to Vector3.zero, the origin of its parent Button_Unlock.
    /// </summary>
    public IEnumerator ZoomUnlockKey() {
        if(type != ButtonType.Unlockable) yield break;

        GameObject keyObj = subObject.transform.FindChild("Button_Unlock").FindChild("Image_Key").gameObject;

        Animator animator = keyObj.GetComponent<Animator>();
        animator.SetBool("IsStopped", true);

        Vector3 startPos = keyObj.transform.localPosition;

        float duration = 0.8f;
        float time = 0;
        // At 60 fps each frame adds about 0.0208, so the flight takes about 48 frames; time can
        // pass 1, and the last assignment lands the key exactly on zero.
        while(time < 1) {
            time += Time.deltaTime / duration;
            keyObj.transform.localPosition = Vector3.Lerp(startPos, Vector3.zero, time);
            yield return null;
        }
        keyObj.transform.localPosition = Vector3.zero;
    }

    public void SetUnlock() {
        if(type == ButtonType.Unlocked) return;

        Destroy(subObject);

        // 解除済容に変更
        subObject = Instantiate(unlockedPrefab, unlockedPrefab.transform.localPosition, unlockedPrefab.transform.localRotation) as GameObject;
        // This path parents with the default worldPositionStays and then restores the prefab's
        // local position and a unit scale.
        subObject.transform.SetParent(transform);
        subObject.transform.localPosition = unlockedPrefab.transform.localPosition;
        subObject.transform.localScale = Vector3.one;

        button.interactable = true;

        type = ButtonType.Unlocked;
    }

    /// <summary>
    /// Collects every child Image under "Stars" in child order, so star i is child i.
    /// </summary>
    private void SetLevelScore(LevelScore score) {
        GameObject stepsObject = subObject.transform.FindChild("Steps").gameObject;
        Text textSteps = stepsObject.transform.FindChild("Text_Steps").GetComponent<Text>();
        GameObject starsObject = subObject.transform.FindChild("Stars").gameObject;
        Image[] starImages = new Image[starsObject.transform.childCount];
        for(int i = 0; i < starsObject.transform.childCount; i++) {
            starImages[i] = starsObject.transform.GetChild(i).GetComponent<Image>();
        }

        // score
        if(score.steps >= 0) {
            // "#,0" groups thousands, so 12345 becomes "12,345"; negative steps are shown as "0".
            textSteps.text = score.steps.ToString("#,0");
        } else {
            textSteps.text = "0";
        }

        // star
        if(score.stars > 0) {
            // Stars of 0 or less leave the prefab's colours unchanged. Otherwise the first
            // score.stars images turn yellow and the rest turn dim: 2 stars with 3 images gives
            // yellow, yellow, dim.
            for(int i = 0; i < starImages.Length; i++) {
                if(i + 1 <= score.stars) {
                    starImages[i].color = COLOR_STAR;
                } else {
                    starImages[i].color = COLOR_STAR_NONE;
                }
            }
        }
    }
}
