/*
 * Enumerations shared by the puzzle modes: level groups, character kinds, display mode and game
 * state.
 */
namespace PopupPuzzle
{
	/// <summary>
	/// レベルグループ
	/// </summary>
	public enum LevelGroup
	{
		/// <summary>
		/// None is -1, so A is 0; End follows TEST and has the value 9.
		/// </summary>
		None = -1,
		A,
		B,
		C,
		D,
		E,
		F,
		G,
		H,
		TEST,
		End,
	};

	/// <summary>
	/// キャラクター種別
	/// </summary>
	public enum CharacterType
	{
		None = 0,

		Player,			// 主人公

		Enemy1,			// 敵1体目
		Enemy2,			// 敵2体目

	};

	/// <summary>
	/// ゲーム中の表示モード
	/// </summary>
	public enum ScreenMode
	{
		Play = 0,
		View,
	}

	/// <summary>
	/// ゲームの状態
	/// </summary>
	public enum GameState
	{
		Openning = 0,
		Playing,
		Pause,
		GameClear,
	};

}
