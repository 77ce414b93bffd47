/*
 * Holds an array of Goal objects as its single public field.
 */
using OBDALIA.Renrevel.Goals;

public class GoalData
{
	public Goal[] Goals;
}
