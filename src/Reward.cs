/*
 * A reward's amount; its name is the one every Unity object has.
 */
using UnityEngine;
using System;

public class Reward : ScriptableObject
{
	public Int32 amount;
}
