namespace Bluetooth
{
    /// <summary>
    /// Kind of a table column (ColumnDefinition.Type).
    /// </summary>
    public enum SensorMode
    {
    }
}
