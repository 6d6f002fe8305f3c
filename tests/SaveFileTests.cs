/*
 * Checks that the game loads its save data into Global.SaveFile.DATA at start and writes it back
 * on close, keeping unknown keys and adding missing defaults.
 */
using System;
using Xunit;

public class SaveFileTests : GameTest
{
    [Fact]
    public void GlobalLoadsTheSaveFileAndWritesItBackWhenTheGameCloses()
    {
        Start("{\"coins\":\"150\",\"unknown\":[1,\"a\"]}");
        Assert.Equal("150", Global.SaveFile.DATA["coins"]);

        host.Close();

        var saved = Saved();
        Assert.Equal("150", saved["coins"]);
        // The integer 1 is expected back as the float 1f.
        Assert.Equal(new Godot.Collections.Array(1f, "a"), saved["unknown"]);
        Assert.Equal("Default", saved["equipped_jetpack"]);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("{\"coins\":")]
    public void AMissingOrUnparsableFileStartsOverEmpty(string content)
    {
        Start(content);
        Assert.False(Global.SaveFile.DATA.Contains("coins"));

        host.Close();

        // Starting empty still writes a default "0" for coins.
        Assert.Equal("0", Saved()["coins"]);
    }
}
