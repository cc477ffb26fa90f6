// The size in pixels of a rendered unit icon.
public enum IconResolution
{
	x32,
	x64,
	x128,
	x256,
	x512
}
