/*
 * Handles input in the Main scene. A press that begins on an Item-layer collider starts the play
 * sequence when the mouse is released. In that sequence the player walks to the play button's
 * floor position, pushes it and runs Dron, and after half a second the SelectLevel scene loads.
 * The settings, credits and share buttons call the OnClick methods, and Escape opens the exit
 * panel. The nested Controls and Effects classes group the inspector references.
 */
using UnityEngine;
using System.Collections;


public class UIMain : UIBase {
    public PlayerForMain player;
    public TapPoint tapPoint;
    public Pointer pointer;
    public PlayButton playButton;
    public Controls controls;
    public Effects effects;

    private bool isPressedPlay;
    private IEnumerator playCoroutine;

    public static int itemMask;


    void Awake() {
        Time.timeScale = 1.0f;    // 万一の場合　リロード対策
    }

    void Start() {
        isPressedPlay = false;
        playCoroutine = null;
        // A bit mask for the Item layer that limits RaycastPlayButton to Item colliders; it is
        // public and static, so it is shared by all instances.
        itemMask = 1 << LayerMask.NameToLayer("Item");

        pointer.StartHopping();
    }

    void Update() {
        CheckESC();

        // Presses and releases over a UI element are ignored, so clicking a button does not also
        // count as a play press.
        if(IsPointerOverEventSystemGameObject()) return;

        if(Input.GetMouseButtonDown(0)) {
            isPressedPlay = RaycastPlayButton();
        }

        // On release, any click closes an open credits panel, and play starts if the press began
        // on the item; the release point is not raycast again.
        if(Input.GetMouseButtonUp(0)) {
            if(controls.creditsPanel.isOpened) {
                controls.creditsPanel.Close();
            }

            if(isPressedPlay) {
                OnClickPlay();
            }
        }
    }

    public void OnClickPlay() {
        // playCoroutine acts as a busy flag, so clicks while the sequence runs are ignored.
        if(playCoroutine != null) return;

        effects.PlaySelectPlay();

        tapPoint.SetPosition(playButton.floorPosition);
        pointer.Stop();
        pointer.gameObject.SetActive(false);
        playCoroutine = StartPlay();
        StartCoroutine(playCoroutine);
    }

    private IEnumerator StartPlay() {
        controls.Hide();

        // Each step is awaited in order: walk, push the button, Dron, then a 0.5 s pause.
        yield return StartCoroutine(player.Move(player.transform.position, playButton.floorPosition));
        tapPoint.Stop();
        yield return StartCoroutine(playButton.PushDown(player.gameObject));
        yield return StartCoroutine(player.Dron());

        yield return new WaitForSeconds(0.5f);

        // ロードシーン
        StartLoadScene("SelectLevel");
        playCoroutine = null;
    }

    public void OnClickSettings() {
        AudioManager.PlayClickSound();
        if(controls.settingsPanel.isOpened) {
            controls.settingsPanel.Close();
        } else {
            controls.settingsPanel.Open();
        }
    }

    public void OnClickShare() {
        AudioManager.PlayClickSound();
        SnsManager.Share(null, SnsManager.appImagePath);
    }

    public void OnClickCredits() {
        AudioManager.PlayClickSound();
        controls.creditsPanel.Open();
    }


    private void CheckESC() {
        if(Input.GetKeyDown(KeyCode.Escape)) {
            controls.exitPanel.Open();
        }
    }

    private bool RaycastPlayButton() {
        RaycastHit hit;
        Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

        // Casts a ray from the main camera through the mouse, up to 100 units, against the Item
        // layer only; the debug line shows only in the Scene view.
        if(Physics.Raycast(ray, out hit, 100, itemMask)) {
            Debug.DrawLine(ray.origin, hit.point, Color.yellow);
            return true;
        }
        return false;
    }


    [System.Serializable]
    public class Controls {
        public GameObject settingsButton;
        public GameObject creditsButton;
        public GameObject shareButton;
        public PopupPanel settingsPanel;
        public PopupPanel creditsPanel;
        public PopupPanel exitPanel;

        public void Show() {
            settingsButton.SetActive(true);
            creditsButton.SetActive(true);
            shareButton.SetActive(true);
        }

        /// <summary>
        /// Besides hiding the buttons, Hide closes any panel that is open.
        /// </summary>
        public void Hide() {
            settingsButton.SetActive(false);
            creditsButton.SetActive(false);
            shareButton.SetActive(false);
            if(settingsPanel.isOpened) settingsPanel.Close();
            if(creditsPanel.isOpened) creditsPanel.Close();
            if(exitPanel.isOpened) exitPanel.Close();
        }
    }


    [System.Serializable]
    public class Effects {
        public AudioClip selectPlaySound;

        public void PlaySelectPlay() {
            if(selectPlaySound != null)
                AudioManager.Play2DSound(selectPlaySound);
        }
    }
}
