internal class InlineProgress : IProgress<double>, IDisposable
{
    private readonly int _posX;
    private readonly int _posY;

    public InlineProgress()
    {
        _posX = Console.CursorLeft;
        _posY = Console.CursorTop;
    }

    /// <summary>
    /// Progress is a 0–1 fraction. P1 shows 0.425 as 42.5%, each over the last at the start position.
    /// </summary>
    public void Report(double progress)
    {
        Console.SetCursorPosition(_posX, _posY);
        Console.WriteLine($"{progress:P1}");
    }

    public void Dispose() => Console.WriteLine("Completed ✓");
}
