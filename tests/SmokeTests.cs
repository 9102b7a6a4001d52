using Xunit;

public class SmokeTests : GameTest
{
    [Fact]
    public void MenuOpens()
    {
        Load("MainMenu");
        Assert.Equal("Gravitas: 0", Text("textGravitas"));
        NoExceptions();
    }
}
