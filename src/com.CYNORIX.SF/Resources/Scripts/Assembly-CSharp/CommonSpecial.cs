// What a doggy bag gives when a remaining move turns into one, in the order of the powerups it hands over.
public static class CommonSpecial
{
	public enum DoggyBagRewardTypes
	{
		none,
		BombPwr,
		RainbowPwr,
		RocketPwr,
		StarBonusPwr,
		ThunderPwr,
	}
}
