/// <summary>
/// Serializable holder with a single bool field, successful, and no behavior.
/// </summary>
[System.Serializable]
public class QueryCompletedResult
{
    public bool successful;
}
