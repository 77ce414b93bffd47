/*
 * Holds the optional callback that SocialView invokes with the challenged friend's Id.
 */
using System;

public class SocialViewData
{
	public Action<string> OnChallengeCallback { get; set; }
}
