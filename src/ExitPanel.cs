/*
 * Confirmation popup where Yes quits the application and No only closes the panel.
 */
using UnityEngine;

public class ExitPanel : PopupPanel {

	public void OnClickYes()
	{
		Application.Quit ();
	}
	
	public void OnClickNo()
	{
		Close ();
	}
	
}
