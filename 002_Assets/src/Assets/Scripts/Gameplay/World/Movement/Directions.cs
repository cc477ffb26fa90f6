// The sides of a bucket whose neighbour buckets were searched.
public struct Directions
{
    public bool left;
    public bool right;
    public bool forward;
    public bool back;
    public bool top;
    public bool bottom;
}
