/// <summary>
/// Animation layers, used as AnimationState.layer; a higher layer plays over the base (0) layer.
/// </summary>
public enum AnimationLayer
{
	BasicActions = 1,
	Gravity = 2,
}
