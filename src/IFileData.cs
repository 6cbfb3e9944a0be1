/// <summary>
/// Data that is written to and read back from its own save file.
/// </summary>
public interface IFileData
{
    void LoadData();
    void SaveData();
}
