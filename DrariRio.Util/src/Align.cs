namespace DrariRio.Util
{
	/// <summary>
	/// Column text alignment, as the align argument of CreateColumn: 0 left, 1 right.
	/// NumLeft lines numbers up on their decimal point near the left edge.
	/// </summary>
	public enum Align
	{
		Left,
		Right,
		Center,
		NumLeft
	}
}
