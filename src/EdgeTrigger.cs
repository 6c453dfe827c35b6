/// <summary>
/// Holds whether an edge trigger belongs to the left side.
/// </summary>
public class EdgeTrigger {
	public bool isLeft;

	public EdgeTrigger(bool _isLeft) {
		isLeft = _isLeft;
	}
}
