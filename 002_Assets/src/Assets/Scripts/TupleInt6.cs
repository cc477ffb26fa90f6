// The six attachment ids of a weapon (see AttachmentPanel), kept with a custom unit.
[System.Serializable]
public class TupleInt6 : Tuple<int, int, int, int, int, int>
{
}
