using Xunit;

public class CoreRulesTests
{
    [Fact]
    public void ObfuscatedIntStoresAnotherValueAndGivesBackTheOriginal()
    {
        CObfuscatedInt oCoins = 1234;
        Assert.NotEqual(1234, oCoins.GetObfuscatedIntValue());
        Assert.Equal(1234, (int)oCoins);
        Assert.Equal(1240, (int)(oCoins + 6));
        Assert.Equal(1234, (int)CObfuscatedInt.FromObfuscatedValue(oCoins.GetObfuscatedIntValue()));
    }
}
