internal class InlineProgress : IProgress<double>, IDisposable
{
    private readonly int _posX;
    private readonly int _posY;

    public InlineProgress()
    {
    }

    /// <summary>
    /// Progress is a 0–1 fraction. P1 shows 0.425 as 42.5%, each on a new line.
    /// </summary>
    public void Report(double progress)
    {
        Console.WriteLine($"{progress:P1}");
    }

    public void Dispose() => Console.WriteLine("Completed ✓");
}
