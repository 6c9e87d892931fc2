namespace ProjectTree.Application.Domain;

public sealed record FileName(string Value)
{
    /// <summary>The folder that holds the file.</summary>
    public string GetFilePath() => Path.GetDirectoryName(Path.GetFullPath(Value))!;
}
