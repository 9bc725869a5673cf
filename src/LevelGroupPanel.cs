/*
 * Builds one page of the level select screen for a level group. It reads the group's play counts,
 * lock flags and scores from SettingsManager and creates one LevelButton tile per level in the
 * Grid child. Each tile's state comes from its own lock flag and the level before it. An
 * achievement badge is then picked from the total stars.
 */
using UnityEngine;
using UnityEngine.UI;
using PopupPuzzle;


public class LevelGroupPanel : MonoBehaviour {
    public GameObject levelButtonBasePrefab;
    public Sprite badgeGold;
    public Sprite badgeSilver;
    public Sprite badgeBronze;

    private Text groupNameText;
    private Image badgeImage;
    private GridLayoutGroup layoutGroup;

    void Awake() {
        badgeImage = transform.FindChild("Image_Badge").GetComponent<Image>();
        groupNameText = transform.FindChild("GroupName").FindChild("Text").GetComponent<Text>();
        layoutGroup = transform.FindChild("Grid").GetComponent<GridLayoutGroup>();
    }

    public void CreateGroupPanel(LevelGroupInfo groupInfo) {
        // The group's enum value indexes SettingsManager's arrays, and each array needs at least
        // levelNum entries.
        int[] playNums = SettingsManager.playNums[(int)groupInfo.group];
        bool[] lockedLevel = SettingsManager.isLockedLevel[(int)groupInfo.group];
        LevelScore[] levelScores = SettingsManager.levelScores[(int)groupInfo.group];
        groupNameText.text = groupInfo.group.ToString();

        int totalPoints = 0;

        int prevPlayNum = 0;
        // Because prevLocked starts true, a locked first level is always shown as Locked.
        bool prevLocked = true;
        for(int i = 0; i < groupInfo.levelNum; i++) {
            LevelButton.ButtonType type;    // ステージ状態　
            if(lockedLevel[i] == false) {
                // 解除済
                type = LevelButton.ButtonType.Unlocked;
            } else {
                // A locked level becomes Unlockable only when the previous level is unlocked, was
                // played at least 3 times and an ad is ready. For example, a previous level with 3
                // plays gives Unlockable, and one with 2 plays gives Locked.
                if(prevLocked == true || prevPlayNum < 3) {
                    // ロック
                    type = LevelButton.ButtonType.Locked;
                } else {
                    if(AdsManager.IsReadyUnityAds()) {
                        // 解除可能
                        type = LevelButton.ButtonType.Unlockable;
                    } else {
                        // 解除ボタン無しの場合はロックで表示
                        type = LevelButton.ButtonType.Locked;
                    }
                }
            }

            GameObject button = Instantiate(levelButtonBasePrefab, Vector3.zero, Quaternion.identity) as GameObject;
            button.name = "Level_" + i;
            button.transform.SetParent(layoutGroup.transform);
            button.transform.localScale = Vector3.one;

            LevelButton levelButton = button.GetComponent<LevelButton>();
            // The LevelInfo gets the global level number startLevelNo + i and the 1-based position
            // i + 1 within the group.
            levelButton.SetLevelInfo(type, new LevelInfo(groupInfo.group, groupInfo.startLevelNo + i, i + 1), levelScores[i], playNums[i]);
            // SetParent kept the world position, so the local z is set back to 0 while x and y
            // stay as they are.
            button.transform.localPosition = new Vector3(button.transform.localPosition.x, button.transform.localPosition.y, 0);

            totalPoints += levelScores[i].stars;
            prevPlayNum = playNums[i];
            prevLocked = lockedLevel[i];
        }

        // 達成バッジ
        bool isAchieved = SettingsManager.IsAchieved(groupInfo.group);
        badgeImage.gameObject.SetActive(isAchieved);
        if(isAchieved) {
            // With 10 levels, 30 stars gives gold, 21 to 29 gives silver and 20 or fewer gives
            // bronze. When the group is not achieved, the badge is hidden.
            if(totalPoints == groupInfo.levelNum * 3) {
                badgeImage.sprite = badgeGold;
            } else if(totalPoints > groupInfo.levelNum * 2) {
                badgeImage.sprite = badgeSilver;
            } else {
                badgeImage.sprite = badgeBronze;
            }
        }
    }
}
