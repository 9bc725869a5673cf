/*
 * Shows one level group panel at a time and slides between neighbouring panels. CreatePager takes
 * the built panels, adds one pager dot per panel under the "Pager" child and shows the initial
 * group. Back and Next start TurnPage, which slides the current panel out one side and the new
 * panel in from the other. It then deactivates the old panel and highlights the matching dot. The
 * page index is the LevelGroup value cast to int, so the group values must match panel indices
 * starting at 0.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using PopupPuzzle;


public class LevelPagerPanel : MonoBehaviour {
    public Image pagerImagePrefab;
    public Color activePagerColor;
    private LevelGroupPanel[] groupPanels;
    private Image[] pagerImages;
    [HideInInspector]
    public LevelGroup currentGroup;

    private GameObject pager;
    public float turnPageDuration = 0.5f;
    private Vector3 centerPos = Vector3.zero;
    /// <summary>
    /// Off-screen positions 1000 local units to the left and right of centre.
    /// </summary>
    private Vector3 leftPos = new Vector3(-1000, 0, 0);
    private Vector3 rightPos = new Vector3(1000, 0, 0);

    /// <summary>
    /// Stays true for the whole slide; Back and Next ignore clicks while it is set, so two slides
    /// never overlap.
    /// </summary>
    private bool isTurningPage;


    public void OnClickBack() {
        if(isTurningPage) return;

        AudioManager.PlayClickSound();

        int currentPage = (int)currentGroup;
        // Back stops at page 0 and Next stops at the last panel, but the click sound still plays
        // when no turn happens.
        if(currentPage > 0) {
            StartCoroutine(TurnPage(currentPage - 1));
        }
    }

    public void OnClickNext() {
        if(isTurningPage) return;

        AudioManager.PlayClickSound();

        int currentPage = (int)currentGroup;
        if(currentPage < groupPanels.Length - 1) {
            StartCoroutine(TurnPage(currentPage + 1));
        }
    }

    public void CreatePager(LevelGroupPanel[] groupPanels, LevelGroup initGroup) {
        this.groupPanels = groupPanels;

        pagerImages = new Image[groupPanels.Length];
        Transform pager = transform.FindChild("Pager");
        for(int i = 0; i < groupPanels.Length; i++) {
            GameObject pagerItem = Instantiate(pagerImagePrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            Image pagerImage = pagerItem.GetComponent<Image>();
            pagerItem.transform.SetParent(pager);
            pagerItem.transform.localPosition = Vector3.zero;
            pagerItem.transform.localScale = Vector3.one;

            pagerImages[i] = pagerImage;
        }

        // Back and Next depend on the groupPanels and currentGroup set here, so this must run
        // first.
        ShowPage(initGroup);
    }

    private void SetPager(int activePage) {
        for(int i = 0; i < pagerImages.Length; i++) {
            if(i == activePage) {
                pagerImages[i].color = activePagerColor;
            } else {
                pagerImages[i].color = Color.white;
            }
        }
    }

    private void ShowPage(LevelGroup group) {
        int showPage = (int)group;

        // Centres and activates the panel without hiding any other panel; it is used only for the
        // first page.
        groupPanels[showPage].transform.localPosition = Vector3.zero;
        groupPanels[showPage].gameObject.SetActive(true);
        SetPager(showPage);
        currentGroup = group;
    }

    private IEnumerator TurnPage(int newPage) {
        isTurningPage = true;

        float startTime = Time.time;
        float time = 0f;

        int currentPage = (int)currentGroup;
        Transform curGroup = groupPanels[currentPage].transform;
        Transform newGroup = groupPanels[newPage].transform;

        Vector3 newGroupFromPos;
        Vector3 curGroupToPos;
        // Moving to a higher page sends the current panel left and brings the new one in from the
        // right. For example, going from page 1 to 2 moves page 1 to (-1000,0,0) while page 2
        // enters from (1000,0,0).
        if(currentPage < newPage) {
            // right to left
            newGroupFromPos = rightPos;
            curGroupToPos = leftPos;
        } else {
            // left to right
            newGroupFromPos = leftPos;
            curGroupToPos = rightPos;
        }

        // create new group
        newGroup.localPosition = newGroupFromPos;
        newGroup.gameObject.SetActive(true);

        Vector3 currentStartPos = curGroup.localPosition;
        Vector3 newStartPos = newGroup.localPosition;

        // The loop ends on elapsed Time.time, while time accumulates the Lerp fraction from frame
        // deltas: with a duration of 0.5 at 60 fps it adds about 0.033 per frame.
        while(Time.time - startTime < turnPageDuration) {
            time += Time.deltaTime / turnPageDuration;
            curGroup.localPosition = Vector3.Lerp(currentStartPos, curGroupToPos, time);
            newGroup.localPosition = Vector3.Lerp(newStartPos, centerPos, time);
            yield return null;
        }

        // delete current group
        curGroup.localPosition = curGroupToPos;
        curGroup.gameObject.SetActive(false);

        // set pager
        currentGroup = (LevelGroup)newPage;
        SetPager((int)currentGroup);

        isTurningPage = false;
    }
}
