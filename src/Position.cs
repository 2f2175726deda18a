/// <summary>
/// A cell of a grid: column x and row y, counted from 0; (-1, -1) stands for no cell.
/// </summary>
public struct Position
{
	public int x;
	public int y;

	public Position(int x, int y)
	{
		this.x = x;
		this.y = y;
	}
}
