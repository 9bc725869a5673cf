/*
 * Runs the level select scene. Start builds every group panel from AppManager's level groups and
 * hands them to the pager, opening at the current level's group. A level click stores its
 * LevelInfo in AppManager.currentLevel and loads the Level scene. An unlock click opens the
 * UnlockPanel, whose OK leads to ShowAds. When the ad callback fires, UnlockLevel saves the
 * unlock, flies the key, plays the effect and switches the tile to unlocked.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using PopupPuzzle;


public class UISelectLevel : UIBase {
    public LevelGroupPanelContainer groupPanelContainer;
    public LevelPagerPanel pagerPanel;
    public Controls controls;
    public Effects effects;

    private LevelButton unlockTarget;
    private IEnumerator unlockLevelCoroutine;


    void Awake() {
        // アプリ未起動からレベル選択画面から開始した場合
        if(AppManager.instance == null) {
            // Start needs AppManager, so Main is loaded instead, and Start returns early in the
            // same case.
            Application.LoadLevel("Main");
            return;
        }

        Time.timeScale = 1.0f;  // 万一の場合リロード対策
    }

    void Start() {
        if(AppManager.instance == null) return;

        groupPanelContainer.CreateGroupPanels(AppManager.instance.levelGroups);
        pagerPanel.CreatePager(groupPanelContainer.groupPanels, AppManager.currentLevel.levelGroup);
    }

    void Update() {
        CheckESC();
    }

    public void OnClickHome() {
        AudioManager.PlayClickSound();
        StartLoadScene("Main");
    }

    /// <summary>
    /// ステージ選択
    /// </summary>
    public void OnClickLevel(LevelInfo levelInfo) {
        if(loadingScene != null) return;

        effects.PlaySelectLevel();

        AppManager.currentLevel = levelInfo;
        StartLoadScene("Level");
    }

    public void OnClickUnlock(LevelButton levelButton) {
        // The select sound plays even when an unlock is already running and the click is then
        // ignored.
        effects.PlaySelectLevel();

        if(unlockLevelCoroutine != null) return;

        controls.unlockPanel.SetTargetLevel(levelButton);
        controls.unlockPanel.Open();
    }

    public void ShowAds(LevelButton levelButton) {
        unlockTarget = levelButton;
        AdsManager.ShowUnityAds(OnEndUnityAds);
    }

    /// <summary>
    /// ビデオ広告終了
    /// </summary>
    public void OnEndUnityAds() {
        // unlockTarget is cleared after use, so a repeated callback without a new ShowAds does
        // nothing.
        if(unlockTarget != null) {
            unlockLevelCoroutine = UnlockLevel(unlockTarget);
            StartCoroutine(unlockLevelCoroutine);
        }
        unlockTarget = null;
    }

    /// <summary>
    /// The unlock is saved before any visuals run. Then come the 0.8 s key flight, 0.5 s, the
    /// effect, 1 s and the tile swap. unlockLevelCoroutine stays set until the end, which blocks
    /// new unlock clicks.
    /// </summary>
    private IEnumerator UnlockLevel(LevelButton levelButton) {
        // レベル解除
        SettingsManager.UnlockLevel(levelButton.levelInfo);

        // 鍵をスクリーン中央に飛ばす
        yield return StartCoroutine(levelButton.ZoomUnlockKey());

        yield return new WaitForSeconds(0.5f);

        // エフェクト
        effects.PlayUnlock(levelButton);

        yield return new WaitForSeconds(1f);

        levelButton.SetUnlock();

        unlockLevelCoroutine = null;
    }

    private void CheckESC() {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            StartLoadScene("Main");
        }
    }


    [System.Serializable]
    public class Controls {
        public UnlockPanel unlockPanel;
    }


    [System.Serializable]
    public class Effects {
        public AudioClip selectLevelSound;
        public AudioClip unlockSound;
        public GameObject unlockParticle;

        public void PlaySelectLevel() {
            if(selectLevelSound != null)
                AudioManager.Play2DSound(selectLevelSound);
        }

        public void PlayUnlock(LevelButton levelButton) {
            if(unlockSound != null)
                AudioManager.Play2DSound(unlockSound);
            if(unlockParticle != null) {
                // Spawns the particle from the "Particles" pool at the tile's world position.
                PoolManager.Pools["Particles"].Spawn(unlockParticle, levelButton.transform.position, unlockParticle.transform.localRotation);
            }
        }
    }
}
