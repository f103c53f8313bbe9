using System.Linq;
using Microsoft.SmallBasic.Library;
using Xunit;
using static Robot;

/// <summary>The rules that the robot's jobs rest on.</summary>
public class RuleTests
{
    [Fact]
    public void BlackNeedsAllThreeChannelsEachAgainstItsOwnMinimum()
    {
        // 30 30 30 lowers every channel's minimum to 30; then only red and green are dark.
        string[] lines = Run(White + "raw 4 30 30 30\nraw 4 20 20 100\n" + Sweep(Open, Wall, Wall));

        Assert.Equal(new[] { Forward, SideLeft, Forward }, Moves(lines));
        Assert.DoesNotContain("Speaker.Note 20 C4 1000", lines);
        Assert.Equal("30", Primitive.GetArrayValue(Field("minread"), 2).ToString());
        Assert.Equal("43.75", Primitive.GetArrayValue(Field("normreading"), 2).ToString());
    }

    [Fact]
    public void AlignmentsMoveTowardTheTargetDistancesAndTurnsAlignToTheFrontWall()
    {
        // Pass 1: left wall at 160 (farther than 142), front at 130: side left, forward, right turn.
        // Pass 2: right wall at 160 (farther than 152), front at 80: side right, no forward, left turn.
        string[] lines = Run(White + Read(130) + Read(Open) + Read(160) + Read(150) + Read(155) + Read(150) + Read(155)
            + "buttons\n" + Read(80) + Read(160) + Read(Open) + Read(150) + Read(155) + Read(150) + Read(155));

        Assert.Equal(new[]
        {
            Forward, SideLeft, Forward, Right, SlowLeft, Forward,
            Forward, SideRight, Left, SlowRight, Forward,
        }, Moves(lines));
    }

    [Fact]
    public void FlagByteAddsThirtyTwoOnlyWithoutBrake()
    {
        Run("i2c 1 21 2050\n");
        int before = Lines().Length;
        Set("m1brake", 0);
        Set("m1rotate", 5);
        Set("m1seconds", 0);

        _SmallBasicProgram.m1start();
        _SmallBasicProgram.m1stop();

        Assert.Equal(new[] { "Sensor.CommunicateI2C 1 3 write 66 5 0 0 0 100 0 0 175 read 0", "Sensor.CommunicateI2C 1 3 write 65 97 read 0" },
            Lines().Skip(before));
    }

    [Fact]
    public void KitsRunOutAfterTheLast()
    {
        Run("i2c 1 21 2050\n");
        int before = Lines().Length;
        Set("pelletcounter", 1);
        Set("averagedirecttemp", 20);
        Set("leftdirecttemp", 30);

        _SmallBasicProgram.victimoperation();
        _SmallBasicProgram.victimoperation();

        Assert.Equal(new[] { Drop, DropperStop }, Lines().Skip(before));
        Assert.Equal("0", Field("pelletcounter").ToString());
    }
}
