namespace fCMS.Storage
{
    /// <summary>
    /// Summary description for StorageType.
    /// </summary>
    public enum StorageType
    {
        Dir,
        File,
        Folder
    }
}
