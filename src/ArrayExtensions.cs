/*
 * Lets an array call ForEach as a method, passing straight to Array.ForEach.
 */
using System;

public static class ArrayExtensions
{
	public static void ForEach<T>( this T[] array, Action<T> action )
	{
		Array.ForEach( array, action );
	}
}
