/*
 * Packs an item type into one int: the ID byte in bits 0–7, a controller byte in bits 8–15, and
 * variant flags (breakable, fixed) from bit 16. ID() masks the low byte, so LADDER 0x7d02,
 * BREAK_LADDER 0x17d02 and FIX_LADDER 0x27d02 all give ID 0x02.
 */
using UnityEngine;

/// <summary>
/// アイテムのタイプ
/// </summary>
public class ItemType
{
	static int FLG_BREAKABLE	= 0x00010000;	//破壊可能
	static int FLG_FIXED		= 0x00020000;	//固定
	
	public static int MSK_ID	= 0x000000ff;	//アイテムＩＤマスク
	public static int ID_N		= 0x00000000;	//アイテムＩＤ――無し
	public static int ID_G		= 0x00000001;	//アイテムＩＤ――ゴール
	public static int ID_L		= 0x00000002;	//アイテムＩＤ――はしご
	public static int ID_R		= 0x00000004;	//アイテムＩＤ――岩
	public static int ID_F		= 0x00000008;	//アイテムＩＤ――炎
	public static int ID_W		= 0x00000010;	//アイテムＩＤ――ワープポイント
	public static int ID_B		= 0x00000020;	//アイテムＩＤ――箱
	public static int ID_T		= 0x00000040;	//アイテムＩＤ――トゲ
	
	static int CTL_G		= 0x00000200;	//コントローラ――ゴール
	static int CTL_L		= 0x00007d00;	//コントローラ――はしご
	static int CTL_R		= 0x00007200;	//コントローラ――岩
	static int CTL_F		= 0x00007200;	//コントローラ――炎
	static int CTL_W		= 0x00006200;	//コントローラ――ワープポイント
	static int CTL_B		= 0x00007200;	//コントローラ――箱
	static int CTL_T		= 0x00007200;	//コントローラ――トゲ

	public static int NONE			= ID_N;						//アイテムタイプ――なし
	public static int GOAL			= ID_G | CTL_G;				//アイテムタイプ――ゴール
	public static int LADDER		= ID_L | CTL_L;				//アイテムタイプ――はしご
	public static int ROCK			= ID_R | CTL_R;				//アイテムタイプ――岩
	public static int FIRE			= ID_F | CTL_F;				//アイテムタイプ――炎
	public static int WARP_POINT	= ID_W | CTL_W;				//アイテムタイプ――ワープポイント
	public static int BOX			= ID_B | CTL_B;				//アイテムタイプ――箱
	public static int THORN			= ID_T | CTL_T;				//アイテムタイプ――トゲ
	public static int BREAK_BOX		= FLG_BREAKABLE | ID_B | CTL_B;	//アイテムタイプ――壊せる箱
	public static int BREAK_LADDER	= FLG_BREAKABLE | ID_L | CTL_L;	//アイテムタイプ――壊せるはしご
	public static int FIX_LADDER	= FLG_FIXED | ID_L | CTL_L;	//アイテムタイプ――固定されたはしご

	public static int ID(int type) {
		return type & ItemType.MSK_ID;
	}

	public static int CTL(int type) {
		// Shifts out the ID byte; any set flag bits remain above the controller byte in the
		// result, e.g. BREAK_BOX gives 0x172.
		return type >> 8;
	}
}
