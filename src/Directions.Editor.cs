/// <summary>
/// Attribute that carries one public Name string, set by its constructor.
/// </summary>
public class NodeEditorElementAttribute : System.Attribute
{
    public NodeEditorElementAttribute(string name)
    {
        Name = name;
    }
    public string Name;
}
