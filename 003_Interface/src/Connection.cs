using System;

/// <summary>
/// DataCLass for holding Data about the connections between ActionObjects.
/// </summary>
[Serializable]
public class Connection
{
    /// <summary>
    /// The ID of the output from where the Connection starts.
    /// </summary>
    public string fromId;
    /// <summary>
    /// The ID of the input to where the Connection ends.
    /// </summary>
    public string toId;
    /// <summary>
    /// The ID of the Connection itself.
    /// </summary>
    public string connectionId;
}
