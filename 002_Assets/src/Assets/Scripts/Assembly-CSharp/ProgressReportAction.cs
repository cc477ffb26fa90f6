/*
 * Adapts an Action<float> to IProgress<float>; each Report calls it directly with the value.
 */
using System;

public class ProgressReportAction : IProgress<float>
{
    public ProgressReportAction(Action<float> action)
	{
        this.action = action;
    }

    public void Report(float value)
	{
        action(value);
    }

    private Action<float> action;
}
