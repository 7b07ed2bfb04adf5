namespace FileSystemMain
{
    /// <summary>
    /// Kind of a tree item. The value is also the tree image index and the device item type.
    /// </summary>
    public enum DataType
    {
        FOLDER = 0,
        FILE = 1,
        MAX
    }
}
