/// <summary>
/// Easing curves of Spline.Ease.
/// </summary>
public enum EasingType
{
	Linear,
	Quadratic,
	Cubic,
	Back,
	Elastic
}
