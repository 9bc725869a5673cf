/*
 * Character placement record: a block position plus a character type, which can be given directly
 * or parsed from a short code string.
 */
using UnityEngine;

public class GameCharacterInfo : BlockPosition {
    public PopupPuzzle.CharacterType type;

    public GameCharacterInfo(PopupPuzzle.CharacterType type, int containerId, int panelId, int localRow, int localCol) 
        : base(containerId, panelId, localRow, localCol) {
        this.type = type;
    }

    public GameCharacterInfo(string typeString, int containerId, int panelId, int localRow, int localCol)
        : base(containerId, panelId, localRow, localCol) {
        SetType(typeString);
    }

    public void SetType(string typeString) {
        type = GetType(typeString);
    }

    public static PopupPuzzle.CharacterType GetType(string typeString) {
        // "S" maps to Player, and "E1" and "E2" to the two enemies. Any other string, including
        // null, maps to None, so an unknown code creates no typed character.
        if (typeString == "S") {
            return PopupPuzzle.CharacterType.Player;
        }
        else if (typeString == "E1") {
            return PopupPuzzle.CharacterType.Enemy1;
        }
        else if (typeString == "E2") {
            return PopupPuzzle.CharacterType.Enemy2;
        }
        return PopupPuzzle.CharacterType.None;
    }
}
