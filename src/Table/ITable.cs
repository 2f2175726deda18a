/*
 * Describes a grid of string cells addressed by row and column.
 */
namespace Table
{
    public interface ITable
    {
        bool isEmpty(int row, int col);
        string read(int row, int col);
        void write(int row, int col, string value);
    }
}
