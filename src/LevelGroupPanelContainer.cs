/*
 * Instantiates one LevelGroupPanel per level group under this object, builds it and hides it. The
 * panels are stored in groupPanels in input order, so a page index equals a group index.
 */
using UnityEngine;
using PopupPuzzle;


public class LevelGroupPanelContainer : MonoBehaviour {
    public LevelGroupPanel levelGroupPanelPrefab;

    [HideInInspector]
    public LevelGroupPanel[] groupPanels;

    public void CreateGroupPanels(LevelGroupInfo[] levelGroups) {
        groupPanels = new LevelGroupPanel[levelGroups.Length];

        for(int i = 0; i < levelGroups.Length; i++) {
            GameObject panel = Instantiate(levelGroupPanelPrefab.gameObject, Vector3.zero, Quaternion.identity) as GameObject;
            panel.transform.SetParent(transform);
            panel.transform.localPosition = Vector3.zero;
            panel.transform.localScale = Vector3.one;

            LevelGroupPanel levelGroupPanel = panel.GetComponent<LevelGroupPanel>();
            levelGroupPanel.CreateGroupPanel(levelGroups[i]);
            // Every panel starts inactive, and the pager activates the one being shown.
            levelGroupPanel.gameObject.SetActive(false);

            groupPanels[i] = levelGroupPanel;
        }
    }
}
