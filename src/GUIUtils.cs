using System;

public static class GUIUtils
{
	/// <summary>
	/// Shows the localized text of a term on the label.
	/// </summary>
	public static void SetTerm( UILabel label, String term )
	{
		label.text = Localization.Get( term );
	}
}
