/*
 * Confirmation popup for unlocking a level. OK or No records the choice and closes the panel. When
 * closing finishes, an OK finds UISelectLevel on "UI" and asks it to show an ad for targetLevel.
 */
using UnityEngine;


public class UnlockPanel : PopupPanel {
    [HideInInspector]
    public LevelButton targetLevel;
    private bool isOk;


    public void SetTargetLevel(LevelButton target) {
        targetLevel = target;
    }

    public void OnClickOk() {
        AudioManager.PlayClickSound();
        isOk = true;
        Close();
    }

    public void OnClickNo() {
        AudioManager.PlayClickSound();
        isOk = false;
        Close();
    }

    protected override void OnClosedPanel() {
        base.OnClosedPanel();
        // isOk is set before Close, so the closing callback sees this choice.
        if(isOk) {
            UISelectLevel ui = GameObject.Find("UI").GetComponent<UISelectLevel>();
            ui.ShowAds(targetLevel);
        }
    }
}
