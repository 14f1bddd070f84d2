namespace Calsavia.ProjectLight.Enemy.Utilities.TargetDetection
{
	// What a detector's ray toward a target found.
	public enum HitResult
	{
		OUTSIDE_FRUSTUM,
		BLOCKED,
		VISIBLE
	}
}
