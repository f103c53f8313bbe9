// Small Basic makes _SmallBasicProgram._Main the entry point of what it compiles; C# needs a Main.
internal static class Start
{
    private static void Main() => _SmallBasicProgram._Main();
}
