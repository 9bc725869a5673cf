/*
 * A serializable pair of a level number and a Tutorial prefab, editable in the inspector.
 */
using UnityEngine;


[System.Serializable]
public class TutorialInfo {
    /// <summary>ステージごとのチュートリアルが実際表示されるステージ番号</summary>
    public int localLevelNo;
    /// <summary>ステージごとのチュートリアル用プレハブ</summary>
    public Tutorial tutorialPrefab;
}
