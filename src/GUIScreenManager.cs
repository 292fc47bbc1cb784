using System;
using System.Collections.Generic;

/// <summary>
/// The stack of open screens. The top one is the screen the player sees.
/// </summary>
public static class GUIScreenManager
{
	static Stack<GUIScreen> s_screens = new Stack<GUIScreen>();


	public static void PushScreen( GUIScreen screen )
	{
		s_screens.Push( screen );
		screen.OnOpening();
	}

	public static void PopScreen()
	{
		if( s_screens.Count > 0 )
		{
			s_screens.Pop().OnClosing();
		}
	}
}
