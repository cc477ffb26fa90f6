//The length of a day in seconds (DayNightController), Off for a fixed time
public enum DayNightCycleSetting
{
	Off = 0,
	Minutes5 = 300,
	Minutes20 = 1200
}
