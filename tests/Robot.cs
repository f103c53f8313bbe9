using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Microsoft.SmallBasic.Library;
using SmallBasicEV3Extension;
using Xunit;

// The program keeps its state in static fields, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the program against the brick stand-in and reads what it commanded.</summary>
internal static class Robot
{
    public const string White = "raw 4 150 120 160\n";
    public const int Wall = 140, Open = 300;

    // The four drive motors' speeds, A to D, of one start: the moves that the program makes.
    public const string Forward = "30 30 -30 -30", Backward = "-30 -30 30 30";
    public const string Left = "-30 30 30 -30", Right = "30 -30 -30 30";
    public const string SlowLeft = "-3 3 3 -3", SlowRight = "3 -3 -3 3";
    public const string SideLeft = "-30 30 -30 30", SideRight = "30 -30 30 -30";

    public const string HeadStop = "Sensor.CommunicateI2C 1 3 write 65 65 read 0";
    public const string DropperStop = "Sensor.CommunicateI2C 1 3 write 65 66 read 0";
    public const string Drop = "Sensor.CommunicateI2C 1 3 write 74 255 255 255 255 236 2 0 215 read 0";

    private static Capture _output;

    /// <summary>One sensor read: the distance, the temperature in hundredths of a degree, the camera's objects.</summary>
    public static string Read(int distance, int temperature = 2000, int objects = 0) =>
        $"i2c 1 21 {temperature}\ni2c 2 1 {distance + 30}\ni2c 3 1 {objects}\n";

    public static string Sweep(int front, int right, int left) => Read(front) + Read(right) + Read(left);

    public static string Head(int speed, int seconds) =>
        $"Sensor.CommunicateI2C 1 3 write 66 255 255 255 255 {speed} {seconds} 0 215 read 0";

    /// <summary>Runs the program on these readings until the stand-in prints "end of readings".</summary>
    public static string[] Run(string readings)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, readings);
        Brick.Load(path);
        Console.SetOut(_output = new Capture());
        new Thread(_SmallBasicProgram._Main) { IsBackground = true }.Start();
        DateTime deadline = DateTime.UtcNow.AddSeconds(60);
        while (!Lines().Contains("end of readings"))
        {
            Assert.True(DateTime.UtcNow < deadline, "no end of readings:\n" + string.Join("\n", Lines()));
            Thread.Sleep(20);
        }
        return Lines();
    }

    public static string[] Lines() => _output.Text.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>The drive motors' starts, four at a time.</summary>
    public static string[] Moves(string[] lines) =>
        lines.Where(line => line.StartsWith("Motor.Start ")).Select(line => line.Split(' ')[2])
            .Chunk(4).Select(speeds => string.Join(" ", speeds)).ToArray();

    /// <summary>Asserts that the lines hold these, in this order.</summary>
    public static void InOrder(string[] lines, params string[] expected)
    {
        int at = 0;
        foreach (string line in expected)
        {
            at = Array.IndexOf(lines, line, at);
            Assert.True(at >= 0, $"not found in order: {line}\n" + string.Join("\n", lines));
            at++;
        }
    }

    public static Primitive Field(string name) => (Primitive)Info(name).GetValue(null);

    public static void Set(string name, Primitive value) => Info(name).SetValue(null, value);

    private static FieldInfo Info(string name) =>
        typeof(_SmallBasicProgram).GetField(name, BindingFlags.NonPublic | BindingFlags.Static);

    private sealed class Capture : TextWriter
    {
        private readonly StringBuilder _text = new StringBuilder();

        public override Encoding Encoding => Encoding.UTF8;

        public string Text
        {
            get { lock (_text) return _text.ToString(); }
        }

        public override void Write(char value)
        {
            lock (_text) _text.Append(value);
        }

        public override void Write(string value)
        {
            lock (_text) _text.Append(value);
        }
    }
}
