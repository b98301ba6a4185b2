/// <summary>
/// Holds next as a string while previous is typed object.
/// </summary>
public class Links
{
    public string next { get; set; }
    public object previous { get; set; }
}
