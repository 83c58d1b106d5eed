/*
 * Plain holder for one column's settings: header text (empty by default), a width, a minimum width
 * starting at 60, and a SensorMode value.
 */
using System;

namespace Bluetooth
{
    public class ColumnDefinition
    {
        #region Propiedades
        private string header = string.Empty;
        public string Header
        {
            get { return header; }
            set { header = value; }
        }

        /// <summary>
        /// Width starts at 0, and nothing here keeps it at or above MinWidth.
        /// </summary>
        private int width;
        public int Width
        {
            get { return width; }
            set { width = value; }
        }

        private int minWidth = 60;
        public int MinWidth
        {
            get { return minWidth; }
            set { minWidth = value; }
        }

        private SensorMode type;
        public SensorMode Type
        {
            get { return type; }
            set { type = value; }
        }
        #endregion
    }
}
