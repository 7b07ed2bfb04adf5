using ZentaRel;

namespace FileSystemMain
{
    /// <summary>
    /// Tag of every tree node: its kind, its header, where it sits and its parent's device ID.
    /// </summary>
    public class CustomNodeData
    {
        public CustomNodeData(DataType type, Header header)
        {
            Type = type;
            NodeHeader = header;
        }

        public DataType Type { get; private set; }
        public Header NodeHeader { get; private set; }
        public string Location { get; set; }
        public int ParentID { get; set; }

        public string GetTypeString()
        {
            return Utils.GetLangText(Type == DataType.FOLDER ? "Folder" : "File");
        }
    }
}
