namespace Autodesk.ProcessPower.Common
{
    /// <summary>
    /// Names one map cell by row and column. Two keys with the same row and column are equal.
    /// </summary>
    public class MapCellKey
    {
        public MapCellKey( string row, string column )
        {
            Row = row;
            Column = column;
        }

        public string Row { get; }
        public string Column { get; }

        public override bool Equals( object obj )
        {
            MapCellKey key = obj as MapCellKey;
            return key != null && key.Row == Row && key.Column == Column;
        }

        public override int GetHashCode()
        {
            return ( Row ?? string.Empty ).GetHashCode() ^ ( Column ?? string.Empty ).GetHashCode() * 31;
        }
    }

    public class MapCellValue
    {
        public MapCellValue( object value )
        {
            Value = value;
        }

        public object Value { get; }
    }
}
