namespace GalveTec.Common
{
    /// <summary>
    /// Constantes para el formato de tablas en toda la aplicación
    /// </summary>
    public static class UIConstants
    {
        // ========== Altura de filas ==========
        public const int HEADER_ROW_HEIGHT = 30;
        public const int DATA_ROW_HEIGHT = 80;

        // ========== Margenes y espaciado ==========
        public const int CELL_MARGIN = 0; // Sin margen entre celdas
        public const int CELL_PADDING = 1;
        public const int CONTROL_MARGIN = 2;
        public const int BORDER_THICKNESS = 1;

        public const int CORNER_RADIUS = 3;

        // ========== Tamaño de componentes individuales ==========
        public const int IMAGE_SIZE = 65; // Imagen piloto/coche/escudería
        public const int COLOR_BOX_SIZE = 65; // Componente color
        public const int IMAGE_CONTAINER_SIZE = 70; // Tamaño del container con borde para imagen
        /// <summary>
        /// Smaller than COLOR_BOX_SIZE; the color box is 65 and its container is 59.
        /// </summary>
        public const int COLOR_CONTAINER_SIZE = 59; // Tamaño del container con borde para color (ligeramente menor)

        public const int SLIDER_WIDTH = 75; // Slider velocidad/gasolina
        public const int TOGGLE_SWITCH_WIDTH = 50; // Toggle switch (Pit Stop)
        public const int TOGGLE_SWITCH_HEIGHT = 25;
        public const int TOGGLE_CIRCLE_SIZE = 21;
        public const int BUTTON_WIDTH = 55; // Botones (Edit/Del)
        public const int BUTTON_HEIGHT = 55;

        // ========== Fuentes ==========
        public const int HEADER_FONT_SIZE = 11;
        public const int DATA_FONT_SIZE = 14;
        public const int LABEL_FONT_SIZE = 11;

        // ========== Padding ==========
        public const int HEADER_PADDING = 1;
        public const int HEADER_MARGIN = 1;

        // ========== Colores ==========
        // Header Background: #ADD8E6 (LightBlue) con borde #808080
        public static readonly string HEADER_BACKGROUND = "#FFADD8E6";
        public static readonly string BORDER_COLOR = "#FF808080";
    }
}
