using System;

/// <summary>
/// The player's account on a sign-in platform, as this device holds it once signed in.
/// </summary>
public class OnlineAccount
{
	public String accountType;
	public String iconName;


	public String AccountId { get; set; }
	public String AccountName { get; set; }
	public String ExtraUserData { get; set; }
	public String VerifyIdentityToken { get; set; }
	public String VerifyPublicKeyURL { get; set; }
	public String VerifyTimestamp { get; set; }
	public String VerifySalt { get; set; }


	/// <summary>
	/// Forgets the account on this device, so that nothing links it to the game any more.
	/// </summary>
	public void Unlink()
	{
		AccountId = null;
		AccountName = null;
		VerifyIdentityToken = null;
	}
}
