namespace Calnerio.Utils
{
    /// <summary>
    /// Explicit values keep each category's number fixed if members are reordered or added.
    /// </summary>
    public enum LogType
    {
        Error = 0,
        Operation = 1,
        File = 2,
        Bad_Image = 3
    }
}
