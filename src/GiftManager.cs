using UnityEngine;
using System;
using System.Collections.Generic;

public class GiftManager : MonoBehaviour
{
	public static GiftManager Instance { get; private set; }

	/// <summary>
	/// The rewards that the game can give.
	/// </summary>
	public List<Reward> rewards = new List<Reward>();


	/// <summary>
	/// Null when none of the game's rewards matches.
	/// </summary>
	public Reward FindReward( String rewardName, Int32 amount )
	{
		return rewards.Find( ( r ) => r.name == rewardName && r.amount == amount );
	}


	#region Unity messages

	protected void Awake()
	{
		Instance = this;
	}

	#endregion
}
