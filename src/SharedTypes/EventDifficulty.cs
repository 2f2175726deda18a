namespace SharedTypes
{
    /// <summary>
    /// easy is 0, and values rise with difficulty up to very_hard at 3.
    /// </summary>
    public enum EventDifficulty
    {
        easy, medium, hard, very_hard
    }
}
